/*
 * Stand-in for the CMS framework: thrown when an approval definition is still used by approvals in review.
 */
namespace EPiServer.Approvals;

public class ApprovalInReviewException : Exception
{
    public ApprovalInReviewException(string message)
        : base(message)
    {
    }
}
