/*
 * Stand-in for the CMS framework: finds the approval of a content version.
 */
using EPiServer.Approvals.ContentApprovals;
using EPiServer.Core;

namespace EPiServer.Approvals;

public interface IApprovalRepository
{
    /// <summary>
    /// The approval in review for the version, null when the version is not in review.
    /// </summary>
    Task<ContentApproval?> GetAsync(ContentReference contentLink);
}
