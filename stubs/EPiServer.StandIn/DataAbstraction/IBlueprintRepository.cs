/*
 * Stand-in for the CMS framework: stores blueprints by ID.
 */
namespace EPiServer.DataAbstraction;

public interface IBlueprintRepository
{
    Task<Blueprint?> GetAsync(Guid id, CancellationToken cancellationToken);

    Task<IEnumerable<Blueprint>> ListAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Saves the blueprint's content, published, where it was created (under the Blueprints root).
    /// </summary>
    Task SaveAsync(Blueprint blueprint, CancellationToken cancellationToken);

    Task DeleteAsync(Guid id, CancellationToken cancellationToken);
}
