/*
 * Stand-in for the CMS framework: thrown when approval definitions cannot be stored at the given location.
 */
namespace EPiServer.Approvals;

public class ApprovalDefinitionOperationException : Exception
{
    public ApprovalDefinitionOperationException(string message)
        : base(message)
    {
    }
}
