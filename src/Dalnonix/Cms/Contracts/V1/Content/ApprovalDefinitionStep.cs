/*
 * One step of an approval sequence and the reviewers who can approve it.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ApprovalDefinitionStep
{
    public string Name { get; set; }

    public List<ApprovalDefinitionReviewer> Reviewers { get; set; } = [];
}
