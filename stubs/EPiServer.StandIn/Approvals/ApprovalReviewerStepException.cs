/*
 * Stand-in for the CMS framework: thrown when the deciding user is not a reviewer of the approval's active step; carries that step's name.
 */
namespace EPiServer.Approvals;

public class ApprovalReviewerStepException : Exception
{
    public ApprovalReviewerStepException(string message, string? stepName)
        : base(message)
    {
        StepName = stepName;
    }

    public string? StepName { get; }
}
