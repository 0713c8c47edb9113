/*
 * Stand-in for the CMS framework: thrown when an approval definition is not well formed.
 */
namespace EPiServer.Approvals;

public class ApprovalDefinitionFormatException : Exception
{
    public ApprovalDefinitionFormatException(string message)
        : base(message)
    {
    }
}
