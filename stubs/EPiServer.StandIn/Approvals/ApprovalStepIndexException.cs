/*
 * Stand-in for the CMS framework: thrown when a decision names a step other than the approval's active step; carries that step's name.
 */
namespace EPiServer.Approvals;

public class ApprovalStepIndexException : Exception
{
    public ApprovalStepIndexException(string message, string? stepName)
        : base(message)
    {
        StepName = stepName;
    }

    public string? StepName { get; }
}
