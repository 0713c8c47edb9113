/*
 * Stand-in for the CMS framework: stores content binding definitions by key.
 */
namespace EPiServer.ContentBindings;

public interface IContentBindingDefinitionRepository
{
    Task<ContentBindingDefinition?> GetAsync(string key, CancellationToken cancellationToken);

    Task<IEnumerable<ContentBindingDefinition>> ListAsync(CancellationToken cancellationToken);

    Task<ContentBindingDefinition> SaveAsync(ContentBindingDefinition definition, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the deleted definition, null when there was none.
    /// </summary>
    Task<ContentBindingDefinition?> DeleteAsync(string key, CancellationToken cancellationToken);
}
