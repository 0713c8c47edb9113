/*
 * Stand-in for the CMS framework: the approval definition that applies to an item, and whether it
 * is stored on an ancestor rather than on the item itself.
 */
namespace EPiServer.Approvals;

public class ApprovalDefinitionResolveResult
{
    public ApprovalDefinitionResolveResult(ApprovalDefinition? definition, bool isInherited)
    {
        Definition = definition;
        IsInherited = isInherited;
    }

    public ApprovalDefinition? Definition { get; }

    public bool IsInherited { get; }
}
