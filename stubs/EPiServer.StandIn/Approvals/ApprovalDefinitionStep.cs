/*
 * Stand-in for the CMS framework: one step of an approval sequence and its reviewers.
 */
namespace EPiServer.Approvals;

public class ApprovalDefinitionStep
{
    public string? Name { get; set; }

    public IList<ApprovalDefinitionReviewer> Reviewers { get; set; } = new List<ApprovalDefinitionReviewer>();
}
