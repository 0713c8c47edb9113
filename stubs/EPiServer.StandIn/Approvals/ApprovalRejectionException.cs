/*
 * Stand-in for the CMS framework: thrown when an approval that is already approved is rejected.
 */
namespace EPiServer.Approvals;

public class ApprovalRejectionException : Exception
{
    public ApprovalRejectionException(string message)
        : base(message)
    {
    }
}
