/*
 * Stand-in for the CMS framework: stores approval definitions by the reference of the item they
 * are defined on.
 */
namespace EPiServer.Approvals;

public interface IApprovalDefinitionRepository
{
    /// <summary>
    /// The definition stored on the item or, failing that, on its nearest ancestor; null when none
    /// applies.
    /// </summary>
    Task<ApprovalDefinitionResolveResult?> ResolveAsync(Uri reference);

    /// <summary>
    /// The definitions stored directly on the given items.
    /// </summary>
    Task<IEnumerable<ApprovalDefinition>?> GetItemsAsync(IEnumerable<Uri> references);

    /// <summary>
    /// ID 0 creates the definition and assigns its ID; an existing ID replaces that definition.
    /// </summary>
    Task SaveAsync(ApprovalDefinition definition);

    Task DeleteAsync(IEnumerable<int> ids);
}
