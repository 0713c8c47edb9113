/*
 * Stand-in for the CMS framework: an approval sequence, its steps and which decisions need a
 * comment. ID 0 marks a definition not saved yet.
 */
namespace EPiServer.Approvals;

public abstract class ApprovalDefinition
{
    public int ID { get; set; }

    public bool IsEnabled { get; set; }

    public bool SelfApprove { get; set; }

    public bool RequireCommentOnApprove { get; set; }

    public bool RequireCommentOnReject { get; set; }

    public bool RequireCommentOnStart { get; set; }

    public IList<ApprovalDefinitionStep> Steps { get; set; } = new List<ApprovalDefinitionStep>();

    public DateTime Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime Saved { get; set; }

    public string? SavedBy { get; set; }

    /// <summary>
    /// A copy whose steps can change without touching this instance; reviewers are immutable and
    /// shared.
    /// </summary>
    internal ApprovalDefinition Copy()
    {
        var copy = (ApprovalDefinition)MemberwiseClone();
        copy.Steps = Steps.Select(s => new ApprovalDefinitionStep { Name = s.Name, Reviewers = s.Reviewers.ToList() }).ToList();
        return copy;
    }
}
