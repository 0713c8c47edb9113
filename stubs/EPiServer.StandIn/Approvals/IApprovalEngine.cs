/*
 * Stand-in for the CMS framework: records decisions and comments on approvals and moves the
 * reviewed version on when an approval is settled.
 */
namespace EPiServer.Approvals;

public interface IApprovalEngine
{
    Task ApproveAsync(int approvalId, string username, int stepIndex, ApprovalDecisionScope scope, string? comment);

    Task RejectAsync(int approvalId, string username, int stepIndex, ApprovalDecisionScope scope, string? comment);

    /// <summary>
    /// Step index -1 comments on the approval as a whole.
    /// </summary>
    Task CommentAsync(int approvalId, string username, int stepIndex, string comment);
}
