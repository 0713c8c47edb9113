/*
 * The approval sequence of a resource: its review steps, which actions need a comment and whether
 * it is inherited from an ancestor. Request body and merge-patch target.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ApprovalDefinition
{
    public string Key { get; set; }

    public ResourceType ResourceType { get; set; }

    public bool IsEnabled { get; set; }

    public bool AllowSelfApproval { get; set; }

    public List<ApprovalAction> RequireComment { get; set; } = [];

    public List<ApprovalDefinitionStep> Steps { get; set; } = [];

    public bool IsInherited { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
