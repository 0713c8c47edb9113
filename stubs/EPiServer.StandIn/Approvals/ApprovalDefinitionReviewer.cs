/*
 * Stand-in for the CMS framework: a user or role that may decide an approval step, for the listed
 * languages; the invariant culture stands for every language.
 */
using System.Globalization;

namespace EPiServer.Approvals;

public class ApprovalDefinitionReviewer
{
    public ApprovalDefinitionReviewer(string name, IEnumerable<CultureInfo> languages, ApprovalDefinitionReviewerType reviewerType)
    {
        Name = name;
        Languages = languages.ToList();
        ReviewerType = reviewerType;
    }

    public string? Name { get; }

    public IList<CultureInfo>? Languages { get; }

    public ApprovalDefinitionReviewerType ReviewerType { get; }
}
