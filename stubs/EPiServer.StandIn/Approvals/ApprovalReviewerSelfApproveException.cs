/*
 * Stand-in for the CMS framework: thrown when the user who started an approval decides it though self approval is off.
 */
namespace EPiServer.Approvals;

public class ApprovalReviewerSelfApproveException : Exception
{
    public ApprovalReviewerSelfApproveException(string message)
        : base(message)
    {
    }
}
