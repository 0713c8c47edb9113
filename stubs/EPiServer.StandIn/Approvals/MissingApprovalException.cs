/*
 * Stand-in for the CMS framework: thrown when no active approval has the given ID.
 */
namespace EPiServer.Approvals;

public class MissingApprovalException : Exception
{
    public MissingApprovalException(string message)
        : base(message)
    {
    }
}
