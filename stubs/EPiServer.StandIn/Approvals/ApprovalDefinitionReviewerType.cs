/*
 * Stand-in for the CMS framework: whether an approval reviewer is a user or a role.
 */
namespace EPiServer.Approvals;

public enum ApprovalDefinitionReviewerType
{
    User = 0,
    Role = 1,
}
