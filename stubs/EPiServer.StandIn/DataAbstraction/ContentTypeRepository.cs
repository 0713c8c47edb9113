/*
 * Stand-in for the CMS framework: keeps content types in memory, each a private copy; loads hand
 * out copies. A save (of one type or a batch) first checks the whole batch - required names and
 * property types, unique names, breaking changes when semantic version validation is on, and that
 * referenced content types exist in the store or the batch - and then stores every type, writing
 * the assigned IDs, ContentTypeID and the Created/Saved stamps back into the passed instances.
 * Deleting is refused while other content types, content sources, content bindings or content
 * items use the type. The store starts with the system content types.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.ContentBindings;
using EPiServer.ContentSources;
using EPiServer.Core;
using EPiServer.Extensions.Internal;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.DataAbstraction;

/// <summary>
/// Stores content types in memory behind one lock, starting from five system types. Each save
/// checks the whole batch before storing anything, then assigns the IDs and stamps and keeps a
/// clone of each type. List and every Load hand out writable clones, unlike the framework's store,
/// which gives shared read-only instances that callers must pass through CreateWritableClone before
/// changing them. Code that edits a loaded type directly therefore works against this stub but not
/// against the framework.
/// </summary>
public sealed class ContentTypeRepository : IContentTypeRepository
{
    internal static readonly Guid RootPageGuid = new("3fa7d9e7-877b-11d3-827c-00a024cacfcb");
    internal static readonly Guid RecycleBinGuid = new("4eea90cd-4210-4115-a399-6d6915554e10");
    internal static readonly Guid ContentAssetFolderGuid = new("e9ab78a3-1bbf-48ef-a8d4-1c1f98e80d91");
    internal static readonly Guid ContentFolderGuid = new("52f8d1e9-6d87-4db6-a465-41890289fb78");
    internal static readonly Guid SectionGuid = new("951a2959-cbad-4c9a-86cd-f17d3537b3d1");

    private readonly object _lock = new();
    private readonly Dictionary<int, ContentType> _types = [];
    private readonly IServiceProvider _services;
    private int _lastId;
    private int _lastPropertyId;

    /// <summary>
    /// The stores of content, content sources and bindings are resolved on use, since they read
    /// content types through this one.
    /// </summary>
    public ContentTypeRepository(IServiceProvider services)
    {
        _services = services;
        var created = DateTime.UtcNow;
        Seed(RootPageGuid, "RootPage", "Root", ContentTypeBase.Page, created);
        Seed(RecycleBinGuid, "RecycleBin", "Recycle Bin", ContentTypeBase.Page, created);
        Seed(ContentFolderGuid, "ContentFolder", "Folder", ContentTypeBase.Folder, created);
        Seed(ContentAssetFolderGuid, "ContentAssetFolder", "Content Asset Folder", ContentTypeBase.Folder, created);
        Seed(SectionGuid, "Section", "Section", ContentTypeBase.Section, created);
    }

    private void Seed(Guid guid, string name, string displayName, ContentTypeBase @base, DateTime created)
    {
        var id = ++_lastId;
        _types[id] = new ContentType
        {
            ID = id,
            GUID = guid,
            Name = name,
            DisplayName = displayName,
            Base = @base,
            Created = created,
            CreatedBy = string.Empty,
            Saved = created,
            SavedBy = string.Empty,
        };
    }

    public IEnumerable<ContentType> List()
    {
        lock (_lock)
            return _types.Values.OrderBy(t => t.ID).Select(t => t.CreateWritableClone()).ToList();
    }

    public ContentType? Load(int id)
    {
        lock (_lock)
            return _types.GetValueOrDefault(id)?.CreateWritableClone();
    }

    public ContentType? Load(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        lock (_lock)
            return FindByName(name)?.CreateWritableClone();
    }

    public ContentType? Load(Guid guid)
    {
        lock (_lock)
            return _types.Values.FirstOrDefault(t => t.GUID == guid)?.CreateWritableClone();
    }

    /// <summary>A copy of the property definition with the ID, looked up across all types.</summary>
    internal PropertyDefinition? LoadPropertyDefinition(int id)
    {
        lock (_lock)
            return _types.Values.SelectMany(t => t.PropertyDefinitions).FirstOrDefault(p => p.ID == id)?.Copy();
    }

    public void Save(ContentType contentType, ContentTypeSaveOptions options) => Save([contentType], options);

    public void Save(IEnumerable<ContentType> contentTypes, ContentTypeSaveOptions options)
    {
        var batch = contentTypes.ToList();
        var user = CurrentUser();
        lock (_lock)
        {
            Validate(batch);
            CheckConflicts(batch);
            if (options.EnableSemanticVersionValidation)
                CheckBreakingChanges(batch);
            CheckDependencies(batch);

            var now = DateTime.UtcNow;
            foreach (var contentType in batch)
            {
                var stored = contentType.ID > 0 ? _types.GetValueOrDefault(contentType.ID) : null;
                if (contentType.ID == 0)
                    contentType.ID = ++_lastId;
                if (contentType.GUID == Guid.Empty)
                    contentType.GUID = Guid.NewGuid();
                contentType.Created = stored?.Created ?? now;
                contentType.CreatedBy = stored is null ? user : stored.CreatedBy;
                contentType.Saved = now;
                contentType.SavedBy = user;
                foreach (var property in contentType.PropertyDefinitions)
                {
                    property.ContentTypeID = contentType.ID;
                    if (property.ID == 0)
                        property.ID = ++_lastPropertyId;
                    property.Saved = now;
                }
                _types[contentType.ID] = contentType.CreateWritableClone();
            }
        }
    }

    public void Delete(ContentType contentType)
    {
        ContentType? stored;
        lock (_lock)
        {
            stored = _types.GetValueOrDefault(contentType.ID) ?? _types.Values.FirstOrDefault(t => t.GUID == contentType.GUID);
            if (stored is null)
                return;

            var users = _types.Values
                .Where(t => t.ID != stored.ID && (t.Contracts.Any(c => c.GUID == stored.GUID)
                    || t.PropertyDefinitions.Any(p => p.ItemTypeReference?.GUID == stored.GUID)))
                .ToDictionary(t => t.ID, t => t.Name);
            if (users.Count > 0)
                throw new DataAbstractionException($"The content type '{stored.Name}' cannot be deleted. It is in use on other content types.", users);
        }

        // The other stores are asked outside the lock, since they read content types themselves.
        var sources = _services.GetService<IContentSourceModelRepository>()?.ListAsync(CancellationToken.None).GetAwaiter().GetResult()
            .Where(s => s.ContentTypeGuid == stored.GUID).ToList();
        if (sources is { Count: > 0 })
            throw new DataAbstractionException($"The content type '{stored.Name}' cannot be deleted. It is used by content sources.", sources);

        var bindings = _services.GetService<IContentBindingDefinitionRepository>()?.ListAsync(CancellationToken.None).GetAwaiter().GetResult()
            .Where(b => b.SourceContentType == stored.GUID || b.TargetContentType == stored.GUID).ToList();
        if (bindings is { Count: > 0 })
            throw new DataAbstractionException($"The content type '{stored.Name}' cannot be deleted. It is used by content bindings.", bindings);

        if (HasInstances(stored.ID))
            throw new DataAbstractionException($"Instances of type '{stored.Name}' exist, so the content type cannot be deleted.");

        lock (_lock)
            _types.Remove(stored.ID);
    }

    /// <summary>Whether any stored content item (deleted ones included) is of the type.</summary>
    private bool HasInstances(int contentTypeId)
    {
        var versions = _services.GetService<IContentVersionRepository>();
        var content = _services.GetService<IContentRepository>();
        if (versions is null || content is null)
            return false;

        var links = versions.List(new VersionFilter(), 0, int.MaxValue, out _)
            .Select(v => v.ContentLink)
            .DistinctBy(l => l.ID)
            .ToList();
        return content.GetItems(links, new LoaderOptions { LanguageLoaderOption.MasterLanguage() })
            .Any(c => c.ContentTypeID == contentTypeId);
    }

    private ContentType? FindByName(string name) =>
        _types.Values.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Names of types and properties, and property types, are required.</summary>
    private static void Validate(List<ContentType> batch)
    {
        var errors = new List<ValidationResult>();
        foreach (var contentType in batch)
        {
            if (string.IsNullOrWhiteSpace(contentType.Name))
                errors.Add(new ValidationResult("The Name field is required.", [nameof(ContentType.Name)]));

            for (var i = 0; i < contentType.PropertyDefinitions.Count; i++)
            {
                var property = contentType.PropertyDefinitions[i];
                if (string.IsNullOrWhiteSpace(property.Name))
                    errors.Add(new ValidationResult("The Name field is required.", [$"{nameof(ContentType.PropertyDefinitions)}[{i}].{nameof(PropertyDefinition.Name)}"]));
                if (property.Type is null)
                    errors.Add(new ValidationResult($"The property '{property.Name}' has no type.", [$"{nameof(ContentType.PropertyDefinitions)}[{i}].{nameof(PropertyDefinition.Type)}"]));
            }
        }

        StandInValidation.ThrowIfAny(errors);
    }

    /// <summary>Names (ignoring case) and GUIDs must be unique among the stored types and the batch.</summary>
    private void CheckConflicts(List<ContentType> batch)
    {
        foreach (var contentType in batch)
        {
            var nameTaken = _types.Values.Any(t => t.ID != contentType.ID && !batch.Any(b => b.ID == t.ID && b.ID > 0)
                    && string.Equals(t.Name, contentType.Name, StringComparison.OrdinalIgnoreCase))
                || batch.Any(b => !ReferenceEquals(b, contentType) && string.Equals(b.Name, contentType.Name, StringComparison.OrdinalIgnoreCase));
            if (nameTaken)
                throw new ConflictingResourceException($"A content type with the name '{contentType.Name}' already exists.", nameof(ContentType.Name));

            var guidTaken = contentType.GUID != Guid.Empty
                && (_types.Values.Any(t => t.ID != contentType.ID && t.GUID == contentType.GUID)
                    || batch.Any(b => !ReferenceEquals(b, contentType) && b.GUID == contentType.GUID));
            if (guidTaken)
                throw new ConflictingResourceException($"A content type with the GUID '{contentType.GUID}' already exists.", nameof(ContentType.GUID));
        }
    }

    /// <summary>Removing a stored property, or changing its type or kind, may lose data.</summary>
    private void CheckBreakingChanges(List<ContentType> batch)
    {
        foreach (var contentType in batch)
        {
            if (contentType.ID == 0 || _types.GetValueOrDefault(contentType.ID) is not { } stored)
                continue;

            foreach (var old in stored.PropertyDefinitions)
            {
                var current = contentType.PropertyDefinitions.FirstOrDefault(p => p.ID == old.ID);
                if (current is null || current.Type?.DefinitionType != old.Type?.DefinitionType || current.Kind != old.Kind)
                    throw new VersionValidationException($"The changes to the content type '{contentType.Name}' may cause data loss (property '{old.Name}').", contentType);
            }
        }
    }

    /// <summary>Contracts and property item types must name types in the store or the batch.</summary>
    private void CheckDependencies(List<ContentType> batch)
    {
        var known = _types.Values.Select(t => t.GUID).Concat(batch.Select(b => b.GUID)).ToHashSet();
        foreach (var contentType in batch)
        {
            foreach (var contract in contentType.Contracts.Where(c => !known.Contains(c.GUID)))
                throw new InvalidDependencyException($"The content type '{contentType.Name}' refers to a contract '{contract.GUID}' that does not exist.");

            foreach (var property in contentType.PropertyDefinitions.Where(p => p.ItemTypeReference is { } r && !known.Contains(r.GUID)))
                throw new InvalidDependencyException($"The property '{property.Name}' of the content type '{contentType.Name}' refers to a content type '{property.ItemTypeReference!.GUID}' that does not exist.", property.Name);
        }
    }

    private string CurrentUser() => _services.GetService<IPrincipalAccessor>()?.CurrentName() ?? string.Empty;
}
