/*
 * Stand-in for the CMS framework: where an approval stands.
 */
namespace EPiServer.Approvals;

public enum ApprovalStatus
{
    InReview = 0,
    Approved = 1,
    Rejected = 2,
}
