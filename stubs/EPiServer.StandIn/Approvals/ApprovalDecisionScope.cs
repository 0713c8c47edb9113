/*
 * Stand-in for the CMS framework: on whose authority an approval decision is made; a decision by
 * an administrator settles the whole approval.
 */
namespace EPiServer.Approvals;

public enum ApprovalDecisionScope
{
    ByReviewer = 0,
    ByAdmin = 1,
}
