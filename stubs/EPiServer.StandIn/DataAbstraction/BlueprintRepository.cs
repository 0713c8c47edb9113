/*
 * Stand-in for the CMS framework: keeps the blueprint list in memory - each blueprint's display
 * name and the reference of its content, which lives in the content store. Loading a blueprint
 * loads that content; deleting one deletes the content.
 */
using EPiServer.Core;
using EPiServer.DataAccess;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.DataAbstraction;

public sealed class BlueprintRepository : IBlueprintRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<Guid, (ContentReference ContentLink, string DisplayName)> _blueprints = [];
    private readonly IServiceProvider _services;

    /// <summary>
    /// The content store is resolved on use, since it may depend on this one.
    /// </summary>
    public BlueprintRepository(IServiceProvider services)
    {
        _services = services;
    }

    private IContentRepository ContentRepository => _services.GetRequiredService<IContentRepository>();

    public Task<Blueprint?> GetAsync(Guid id, CancellationToken cancellationToken)
    {
        (ContentReference ContentLink, string DisplayName) entry;
        lock (_lock)
        {
            if (!_blueprints.TryGetValue(id, out entry))
                return Task.FromResult<Blueprint?>(null);
        }

        return Task.FromResult(Load(id, entry.ContentLink, entry.DisplayName));
    }

    public Task<IEnumerable<Blueprint>> ListAsync(CancellationToken cancellationToken)
    {
        List<KeyValuePair<Guid, (ContentReference ContentLink, string DisplayName)>> entries;
        lock (_lock)
            entries = _blueprints.ToList();

        return Task.FromResult<IEnumerable<Blueprint>>(entries
            .Select(e => Load(e.Key, e.Value.ContentLink, e.Value.DisplayName))
            .OfType<Blueprint>()
            .ToList());
    }

    public Task SaveAsync(Blueprint blueprint, CancellationToken cancellationToken)
    {
        var contentLink = ContentRepository.Save(blueprint.Content, SaveAction.Publish | SaveAction.SkipValidation);
        lock (_lock)
            _blueprints[blueprint.ID] = (contentLink.ToReferenceWithoutVersion(), blueprint.DisplayName);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Guid id, CancellationToken cancellationToken)
    {
        (ContentReference ContentLink, string DisplayName) entry;
        lock (_lock)
        {
            if (!_blueprints.Remove(id, out entry))
                return Task.CompletedTask;
        }

        ContentRepository.Delete(entry.ContentLink, true);
        return Task.CompletedTask;
    }

    private Blueprint? Load(Guid id, ContentReference contentLink, string displayName) =>
        ContentRepository.TryGet(contentLink, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out IContent? content) && content is not null
            ? new Blueprint { ID = id, DisplayName = displayName, Content = content }
            : null;
}
