/*
 * Stand-in for the CMS framework: the approval of one content version, the definition it follows,
 * its active step and the comments made on it.
 */
using EPiServer.Core;

namespace EPiServer.Approvals.ContentApprovals;

public class ContentApproval
{
    public int ID { get; set; }

    public ContentReference ContentLink { get; set; }

    /// <summary>
    /// 0 when no definition applied when the review started.
    /// </summary>
    public int DefinitionID { get; set; }

    public int ActiveStepIndex { get; set; }

    public ApprovalStatus Status { get; set; }

    public string? StartedBy { get; set; }

    public IList<(string Username, int StepIndex, string Comment)> Comments { get; } = new List<(string, int, string)>();
}
