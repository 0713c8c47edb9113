/*
 * Stand-in for the CMS framework: stores content sources by key.
 */
namespace EPiServer.ContentSources;

public interface IContentSourceModelRepository
{
    Task<ContentSourceModel?> GetAsync(string key, CancellationToken cancellationToken);

    Task<IEnumerable<ContentSourceModel>> ListAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Returns the stored source, with the GUID of its content type filled in.
    /// </summary>
    Task<ContentSourceModel> SaveAsync(ContentSourceModel model, SkipContentSourceValidation skipValidation, CancellationToken cancellationToken);

    Task DeleteAsync(string key, CancellationToken cancellationToken);
}
