/*
 * Stand-in for the CMS framework: keeps content sources in memory by key, ignoring case. Saving
 * requires a source type and the "Id" and "Name" property mappings, finds or creates the content
 * type "_" + SourceType with the source's base type, and stamps the source. Deleting also deletes
 * that content type when no other source uses it, and is refused while content of the type exists.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.DataAbstraction;
using EPiServer.Extensions.Internal;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ContentSources;

public sealed class ContentSourceModelRepository : IContentSourceModelRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<string, ContentSourceModel> _sources = new(StringComparer.OrdinalIgnoreCase);
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;

    /// <summary>
    /// The content type store is resolved on use, since it may depend on this one.
    /// </summary>
    public ContentSourceModelRepository(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public Task<ContentSourceModel?> GetAsync(string key, CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult(_sources.TryGetValue(key, out var model) ? model.Copy() : null);
    }

    public Task<IEnumerable<ContentSourceModel>> ListAsync(CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult<IEnumerable<ContentSourceModel>>(_sources.Values.Select(m => m.Copy()).ToList());
    }

    public Task<ContentSourceModel> SaveAsync(ContentSourceModel model, SkipContentSourceValidation skipValidation, CancellationToken cancellationToken)
    {
        var errors = new List<ValidationResult>();
        if (string.IsNullOrWhiteSpace(model.SourceType))
            errors.Add(new ValidationResult($"'{nameof(ContentSourceModel.SourceType)}' is required", [nameof(ContentSourceModel.SourceType)]));
        foreach (var mapping in new[] { PropertyMappings.Id, PropertyMappings.Name })
        {
            if (!model.PropertyMappings.TryGetValue(mapping, out var field) || string.IsNullOrWhiteSpace(field))
                errors.Add(new ValidationResult($"'{mapping}' is required", [$"{nameof(ContentSourceModel.PropertyMappings)}.{mapping}"]));
        }

        StandInValidation.ThrowIfAny(errors);

        var contentType = GetOrCreateContentType(model);
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            var existing = _sources.GetValueOrDefault(model.Key);
            var stored = model.Copy();
            stored.ContentTypeGuid = contentType.GUID;
            stored.Created = existing?.Created ?? now;
            stored.CreatedBy = existing is null ? user : existing.CreatedBy;
            stored.Saved = now;
            stored.SavedBy = user;
            _sources[stored.Key] = stored;
            return Task.FromResult(stored.Copy());
        }
    }

    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        ContentSourceModel? removed;
        bool typeShared;
        lock (_lock)
        {
            if (!_sources.Remove(key, out removed))
                return Task.CompletedTask;
            typeShared = _sources.Values.Any(s => s.ContentTypeGuid == removed.ContentTypeGuid);
        }

        var contentTypeRepository = _services.GetRequiredService<IContentTypeRepository>();
        if (typeShared || removed.ContentTypeGuid is not { } typeGuid || contentTypeRepository.Load(typeGuid) is not { } contentType)
            return Task.CompletedTask;

        try
        {
            contentTypeRepository.Delete(contentType);
        }
        catch (DataAbstractionException)
        {
            // The type still has content, so the source stays.
            lock (_lock)
                _sources[removed.Key] = removed;
            throw new ContentTypeUsageException(contentType);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The content type "_" + SourceType, created with the source's base type when missing; an
    /// existing one must have that base type.
    /// </summary>
    private ContentType GetOrCreateContentType(ContentSourceModel model)
    {
        var contentTypeRepository = _services.GetRequiredService<IContentTypeRepository>();
        var name = "_" + model.SourceType;
        var contentType = contentTypeRepository.Load(name);
        if (contentType is null)
        {
            contentType = new ContentType { GUID = Guid.NewGuid(), Name = name, Base = model.ContentTypeBase };
            contentTypeRepository.Save(contentType, new ContentTypeSaveOptions());
        }
        else if (!Equals(contentType.Base, model.ContentTypeBase))
        {
            throw new InvalidContentTypeBaseException($"The content type '{name}' has the base type '{contentType.Base}', not '{model.ContentTypeBase}'.");
        }

        return contentType;
    }
}
