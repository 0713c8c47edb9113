/*
 * Stand-in for the CMS framework: thrown when an approval decision lacks the comment its definition requires.
 */
namespace EPiServer.Approvals;

public class ApprovalMissingCommentException : Exception
{
    public ApprovalMissingCommentException(string message)
        : base(message)
    {
    }
}
