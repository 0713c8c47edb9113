/*
 * Stand-in for the CMS framework: the in-memory content store behind the content repository and
 * loader, the version repository, permanent links, the parent restore record, the node loader, asset
 * folders and ancestors. Each item keeps its place in the tree and its versions per language; each
 * version keeps its status and a private snapshot of the saved content. Loads hand out read-only
 * copies of a snapshot with the item's current state filled in. Saves apply the SaveAction: the
 * command in ActionMask sets the status (CheckOut 6 = draft), ForceNewVersion and
 * ForceCurrentVersion choose between a new version and the loaded one. Scheduled versions are
 * published when their StartPublish time has passed, checked on every call. Operations the callers
 * expect to be refused check the current user's access through IContentAccessEvaluator. The store
 * starts with the system content of the API: root, recycle bin, global assets, content assets and
 * blueprints, with fixed IDs.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using EPiServer.Applications;
using EPiServer.Construction;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Validation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Core.Internal;

/// <summary>
/// Holds every content item in two in-memory maps, items by ID and IDs by GUID, with one counter
/// that hands out item IDs after the seeded system items and one that hands out WorkIDs. Apart from
/// GetDefault and Evaluate, every public and internal operation does its store work under the lock
/// that Enter returns, and Enter seeds first, so a plain read can also change stored version
/// statuses. A load goes through Find, then Resolve, which picks a version by WorkID or by
/// language, then Materialize, which builds the returned copy. A save runs Evaluate, then the
/// parent, access, personalization and validation checks, then PickVersion, then stores a fresh
/// snapshot and, for a published version, calls Publish to demote the version it replaces. Tree
/// changes rewrite ParentLink and the Deleted marks of whole subtrees, which Subtree walks parents
/// first.
/// </summary>
internal sealed class ContentStore : IContentRepository
{
    private readonly object _lock = new();
    private readonly IServiceProvider _services;
    private readonly Dictionary<int, StoredItem> _items = [];
    private readonly Dictionary<Guid, int> _ids = [];
    private int _lastId = ContentReference.BlueprintsID;
    private int _lastWorkId;
    private volatile bool _seeded;

    /// <summary>
    /// The other stores are resolved on use, since several of them read content through this one.
    /// </summary>
    public ContentStore(IServiceProvider services)
    {
        _services = services;
    }

    private sealed class StoredItem
    {
        public int ID;
        public Guid Guid;
        public int ContentTypeID;
        public Type ModelType = typeof(PageData);
        public ContentReference ParentLink = ContentReference.EmptyReference;
        public CultureInfo MasterLanguage = CultureInfo.InvariantCulture;
        public DateTime Created;
        public string CreatedBy = string.Empty;
        public DateTime? Deleted;
        public string? DeletedBy;
        public ContentReference? RestoreParent;
        public List<StoredVersion> Versions = [];

        public bool Localizable => typeof(ILocalizable).IsAssignableFrom(ModelType);

        public bool Versionable => typeof(IVersionable).IsAssignableFrom(ModelType);
    }

    private sealed class StoredVersion
    {
        public int WorkID;
        public CultureInfo Language = CultureInfo.InvariantCulture;
        public VersionStatus Status;
        public ContentData Content = null!;
        public DateTime Saved;
        public string SavedBy = string.Empty;
    }

    private IContentTypeRepository ContentTypes => _services.GetRequiredService<IContentTypeRepository>();

    private string CurrentUser => _services.GetService<IPrincipalAccessor>()?.CurrentName() ?? string.Empty;

    // ---- IContentLoader / IContentRepository: loading ----

    public T Get<T>(ContentReference contentLink) where T : IContentData =>
        TryGet(contentLink, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out T content)
            ? content
            : throw new EPiServerException($"Content with id {contentLink} was not found.");

    public T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData
    {
        lock (Enter())
        {
            var item = _ids.TryGetValue(contentGuid, out var id) ? _items[id] : null;
            var version = item is null ? null : Resolve(item, new ContentReference(item.ID), selector.Language, false);
            // A missing item or version ends in a plain EPiServerException here and in Get by
            // ContentReference, which goes through TryGet; the framework's loader throws
            // ContentNotFoundException instead, so code that catches only that type does not catch
            // these.
            return version is not null && Materialize(item!, version) is T content
                ? content
                : throw new EPiServerException($"Content with GUID {contentGuid:N} was not found.");
        }
    }

    public bool TryGet<T>(ContentReference contentLink, LoaderOptions settings, out T content) where T : IContentData
    {
        lock (Enter())
        {
            if (Load(contentLink, settings) is T loaded)
            {
                content = loaded;
                return true;
            }
        }

        content = default!;
        return false;
    }

    public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LoaderOptions settings)
    {
        lock (Enter())
        {
            return contentLinks.Select(link => Load(link, settings)).OfType<IContent>().ToList();
        }
    }

    public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions settings) where T : IContentData
    {
        lock (Enter())
        {
            return Children(contentLink).Select(child => Load(new ContentReference(child.ID), settings)).OfType<T>().ToList();
        }
    }

    public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContent =>
        GetChildren<T>(contentLink, new LoaderOptions { LanguageLoaderOption.FallbackWithMaster(language) }).Skip(startIndex).Take(maxRows).ToList();

    // ---- IContentRepository: new instances ----

    public T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo? language) where T : IContentData
    {
        EnsureSeeded();
        var contentType = ContentTypes.Load(contentTypeID)
            ?? throw new EPiServerException($"The content type with id {contentTypeID} does not exist.");
        if (contentType.IsContract)
        {
            var exception = new EPiServerException($"The content type '{contentType.Name}' is a contract and cannot be used to create content.");
            exception.Data["IsContract"] = true;
            throw exception;
        }

        var content = CreateInstance(contentType);
        var factory = _services.GetRequiredService<IPropertyDataFactory>();
        content.SetProperties(new PropertyDataCollection(contentType.PropertyDefinitions.Select(factory.CreateProperty)));
        content.ContentTypeID = contentType.ID;
        content.ParentLink = parentLink.ToReferenceWithoutVersion();
        content.ContentGuid = Guid.NewGuid();
        if (content is ILocalizable && language is not null)
        {
            content.Language = language;
            content.MasterLanguage = language;
            content.ExistingLanguages = [];
        }
        content.SecurityResolver = ResolveSecurity;
        content.ResetModified();
        return (T)(object)content;
    }

    public T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo language) where T : IContentData
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            var master = Current(item, item.MasterLanguage, false)
                ?? throw new EPiServerException($"Content with id {contentLink} has no master language version.");
            var content = (ContentData)Materialize(item, master).CreateWritableClone();
            content.ContentLink = new ContentReference(item.ID);
            content.Language = language;
            content.Status = VersionStatus.CheckedOut;
            content.IsPendingPublish = true;
            content.StartPublish = null;
            content.StopPublish = null;
            content.Variation = null;
            content.ResetModified();
            return (T)(object)content;
        }
    }

    // ---- IContentRepository: saving ----

    public ContentReference Save(IContent content, SaveAction action)
    {
        var data = content as ContentData
            ?? throw new NotSupportedException($"Only content created by the content store can be saved ({content.GetType().Name}).");
        var transition = Evaluate(content, action);
        var isNew = ContentReference.IsNullOrEmpty(content.ContentLink);

        lock (Enter())
        {
            StoredItem? item = null;
            if (!isNew)
            {
                item = FindExisting(content.ContentLink);
            }
            else if (Find(content.ParentLink) is null)
            {
                throw new EPiServerException($"The parent {content.ParentLink} of the new content does not exist.");
            }

            CheckSaveAccess(content, transition, isNew);
            CheckPersonalization(content);
            if (!action.HasFlag(SaveAction.SkipValidation))
            {
                Validate(content, action, transition.CreateNewVersion);
            }

            var user = CurrentUser;
            var now = DateTime.UtcNow;
            var language = content is ILocalizable localizable && !IsInvariant(localizable.Language) ? localizable.Language : CultureInfo.InvariantCulture;
            if (item is null)
            {
                var guid = content.ContentGuid == Guid.Empty ? Guid.NewGuid() : content.ContentGuid;
                if (_ids.ContainsKey(guid))
                {
                    throw new EPiServerException($"A content item with the GUID {guid:N} already exists.");
                }

                item = new StoredItem
                {
                    ID = ++_lastId,
                    Guid = guid,
                    ContentTypeID = content.ContentTypeID,
                    ModelType = data.GetType(),
                    ParentLink = content.ParentLink.ToReferenceWithoutVersion(),
                    MasterLanguage = language,
                    Created = now,
                    CreatedBy = user,
                };
                _items[item.ID] = item;
                _ids[guid] = item.ID;
            }

            var version = PickVersion(item, content, language, action);
            if (version is null)
            {
                version = new StoredVersion { WorkID = ++_lastWorkId, Language = language, Status = VersionStatus.CheckedOut };
                item.Versions.Add(version);
            }

            var snapshot = (ContentData)data.CreateWritableClone();
            if (snapshot is IRoutable && string.IsNullOrEmpty(snapshot.RouteSegment))
            {
                snapshot.RouteSegment = UrlSegmentGenerator.Create(snapshot.Name);
            }

            version.Content = snapshot;
            version.Saved = now;
            version.SavedBy = user;
            version.Status = item.Versionable ? transition.NextStatus : VersionStatus.Published;
            if (version.Status is VersionStatus.Published or VersionStatus.DelayedPublish)
            {
                snapshot.StartPublish ??= now;
            }
            if (version.Status == VersionStatus.Published)
            {
                Publish(item, version);
            }

            var result = new ContentReference(item.ID, item.Versionable ? version.WorkID : 0);
            if (!data.IsReadOnly)
            {
                data.ContentLink = result.CreateWritableClone();
                data.ContentGuid = item.Guid;
            }
            return result;
        }
    }

    // ---- IContentRepository: tree changes ----

    public void Delete(ContentReference contentLink, bool forceDelete)
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            CheckAccess(item, AccessLevel.Delete);
            CheckEntryPoints(item);
            // forceDelete is ignored: this stub removes the subtree, and the assets of each
            // removed item, without looking for content that still links to them, while the
            // framework refuses to delete referenced content unless forceDelete is true.
            foreach (var removed in Subtree(item).ToList())
            {
                foreach (var folder in _items.Values.Where(i => IsAssetFolderOf(i, removed)).ToList())
                {
                    foreach (var asset in Subtree(folder).ToList())
                    {
                        Remove(asset);
                    }
                }
                Remove(removed);
            }
        }
    }

    public void MoveToWastebasket(ContentReference contentLink)
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            CheckAccess(item, AccessLevel.Delete);
            CheckEntryPoints(item);
            TrashItem(item);
        }
    }

    public void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access)
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            CheckAccess(item, access);
            if (SameLanguage(item.MasterLanguage, languageBranch))
            {
                throw new EPiServerException($"The master language branch '{languageBranch}' cannot be deleted.");
            }
            item.Versions.RemoveAll(v => SameLanguage(v.Language, languageBranch));
        }
    }

    public ContentReference Move(ContentReference contentLink, ContentReference destination)
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            var target = Find(destination) ?? throw new EPiServerException($"The destination {destination} does not exist.");
            CheckAccess(item, AccessLevel.Edit);
            CheckAccess(target, AccessLevel.Create);
            if (Subtree(item).Contains(target))
            {
                throw new EPiServerException("Content cannot be moved below itself.");
            }

            if (target.ID == ContentReference.WasteBasketID)
            {
                TrashItem(item);
            }
            else
            {
                item.ParentLink = new ContentReference(target.ID);
                if (item.Deleted.HasValue && !IsInWasteBasket(target))
                {
                    item.RestoreParent = null;
                    foreach (var restored in Subtree(item))
                    {
                        restored.Deleted = null;
                        restored.DeletedBy = null;
                    }
                }
            }
            return new ContentReference(item.ID);
        }
    }

    public ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool workForMaster)
    {
        lock (Enter())
        {
            var item = FindExisting(source);
            var target = Find(destination) ?? throw new EPiServerException($"The destination {destination} does not exist.");
            CheckAccess(item, requiredSourceAccess);
            CheckAccess(target, requiredDestinationAccess);
            if (Subtree(item).Contains(target))
            {
                throw new EPiServerException("Content cannot be copied below itself.");
            }
            return new ContentReference(CopyItem(item, target, CurrentUser, DateTime.UtcNow).ID);
        }
    }

    // ---- Services for the version repository, node loader, links, assets and ancestors ----

    internal IEnumerable<ContentVersionInfo> ListVersions(VersionFilter filter, int startIndex, int maxRows, out int totalCount)
    {
        lock (Enter())
        {
            IEnumerable<StoredItem> items = filter.ContentLink is null
                ? _items.Values
                : Find(filter.ContentLink) is { } one ? [one] : [];
            var languages = filter.Languages?.ToList();
            var statuses = filter.Statuses?.ToHashSet();
            var matches = items
                .Where(item => !(filter.ExcludeDeleted && item.Deleted.HasValue))
                .SelectMany(item => item.Versions.Select(version => (Item: item, Version: version)))
                .Where(m => languages is null || languages.Any(l => SameLanguage(l, m.Version.Language)))
                .Where(m => statuses is null || statuses.Contains(StatusOf(m.Item, m.Version)));
            matches = filter.SortDirection == VersionSortDirection.Descending
                ? matches.OrderByDescending(m => m.Version.Saved).ThenByDescending(m => m.Version.WorkID)
                : matches.OrderBy(m => m.Version.Saved).ThenBy(m => m.Version.WorkID);
            var list = matches.ToList();
            totalCount = list.Count;
            return list.Skip(startIndex).Take(maxRows)
                .Select(m => new ContentVersionInfo(new ContentReference(m.Item.ID, m.Item.Versionable ? m.Version.WorkID : 0)))
                .ToList();
        }
    }

    /// <summary>
    /// Refuses the master version of a language: its published version, or its first version while
    /// nothing is published.
    /// </summary>
    internal void DeleteVersion(ContentReference contentLink)
    {
        lock (Enter())
        {
            var item = FindExisting(contentLink);
            var version = Resolve(item, contentLink, null, false) ?? throw new EPiServerException($"Version {contentLink} was not found.");
            CheckAccess(item, AccessLevel.Delete, version);
            if (version == MasterVersion(item, version.Language))
            {
                throw new ArgumentException("The selected version is published or the current master version for a language and cannot be deleted");
            }
            item.Versions.Remove(version);
        }
    }

    internal ContentNode? GetNode(Guid contentGuid)
    {
        lock (Enter())
        {
            return _ids.TryGetValue(contentGuid, out var id) ? ToNode(_items[id]) : null;
        }
    }

    internal ContentNode? GetNode(ContentReference contentLink)
    {
        lock (Enter())
        {
            return Find(contentLink) is { } item ? ToNode(item) : null;
        }
    }

    internal PermanentLinkMap? FindLink(Guid contentGuid)
    {
        lock (Enter())
        {
            return _ids.TryGetValue(contentGuid, out var id) ? new PermanentLinkMap(contentGuid, new ContentReference(id)) : null;
        }
    }

    internal PermanentLinkMap? FindLink(ContentReference contentLink)
    {
        lock (Enter())
        {
            return Find(contentLink) is { } item ? new PermanentLinkMap(item.Guid, new ContentReference(item.ID)) : null;
        }
    }

    internal ContentReference GetRestoreParent(ContentReference contentLink)
    {
        lock (Enter())
        {
            return Find(contentLink)?.RestoreParent?.CreateWritableClone() ?? ContentReference.EmptyReference;
        }
    }

    /// <summary>
    /// The asset folder of the owner; with <paramref name="create"/> a missing folder is created
    /// for owners that can have assets (pages and shared blocks).
    /// </summary>
    internal ContentAssetFolder? GetAssetFolder(ContentReference ownerLink, bool create)
    {
        lock (Enter())
        {
            var owner = Find(ownerLink);
            if (owner is null)
            {
                return null;
            }

            var folder = _items.Values.FirstOrDefault(i => IsAssetFolderOf(i, owner));
            if (folder is null && create && CanOwnAssets(owner))
            {
                var type = ContentTypes.Load(ContentTypeRepository.ContentAssetFolderGuid);
                folder = AddItem(new ContentAssetFolder { ContentOwnerID = owner.Guid }, ++_lastId, Guid.NewGuid(), type?.ID ?? 0,
                    ContentReference.ContentAssetsID, owner.Guid.ToString("N"), CurrentUser);
            }
            return folder is null ? null : Materialize(folder, Current(folder, folder.MasterLanguage, false)!) as ContentAssetFolder;
        }
    }

    /// <summary>The owner of the asset folder that holds the item (or is the item).</summary>
    internal IContent? GetAssetOwner(ContentReference contentLink)
    {
        lock (Enter())
        {
            for (var item = Find(contentLink); item is not null; item = Find(item.ParentLink))
            {
                if (Current(item, item.MasterLanguage, false)?.Content is ContentAssetFolder folder)
                {
                    return _ids.TryGetValue(folder.ContentOwnerID, out var ownerId)
                        ? Load(new ContentReference(ownerId), null) as IContent
                        : null;
                }
            }
            return null;
        }
    }

    /// <summary>The parents of the item, nearest first, up to the root.</summary>
    internal IEnumerable<ContentReference> GetAncestors(ContentReference contentLink)
    {
        lock (Enter())
        {
            var result = new List<ContentReference>();
            var seen = new HashSet<int>();
            for (var item = Find(Find(contentLink)?.ParentLink); item is not null && seen.Add(item.ID); item = Find(item.ParentLink))
            {
                result.Add(new ContentReference(item.ID));
            }
            return result;
        }
    }

    /// <summary>
    /// Unsaved items are NotCreated; the next status follows the command, and a non-versioned item
    /// is always published.
    /// </summary>
    internal static StatusTransition Evaluate(IContent content, SaveAction action)
    {
        var isNew = ContentReference.IsNullOrEmpty(content.ContentLink);
        var current = isNew ? VersionStatus.NotCreated : content is IVersionable versionable ? versionable.Status : VersionStatus.Published;
        if (content is not IVersionable)
        {
            return new StatusTransition(current, VersionStatus.Published, isNew);
        }

        var next = (action & SaveAction.ActionMask) switch
        {
            SaveAction.CheckIn => VersionStatus.CheckedIn,
            SaveAction.Publish => VersionStatus.Published,
            SaveAction.Schedule => VersionStatus.DelayedPublish,
            SaveAction.Reject => VersionStatus.Rejected,
            SaveAction.RequestApproval => VersionStatus.AwaitingApproval,
            SaveAction.CheckOut => VersionStatus.CheckedOut,
            _ => current is VersionStatus.NotCreated ? VersionStatus.CheckedOut : current,
        };
        var createNewVersion = isNew
            || action.HasFlag(SaveAction.ForceNewVersion)
            || (!action.HasFlag(SaveAction.ForceCurrentVersion) && current is VersionStatus.Published or VersionStatus.PreviouslyPublished);
        return new StatusTransition(current, next, createNewVersion);
    }

    // ---- Loading internals ----

    /// <summary>Seeds the store once and publishes due scheduled versions; returns the lock.</summary>
    private object Enter()
    {
        EnsureSeeded();
        lock (_lock)
        {
            var now = DateTime.UtcNow;
            foreach (var item in _items.Values)
            {
                foreach (var due in item.Versions.Where(v => v.Status == VersionStatus.DelayedPublish && v.Content.StartPublish <= now).ToList())
                {
                    due.Status = VersionStatus.Published;
                    Publish(item, due);
                }
            }
        }
        return _lock;
    }

    private IContentData? Load(ContentReference? contentLink, LoaderOptions? settings)
    {
        var item = Find(contentLink);
        if (item is null)
        {
            return null;
        }

        var option = settings?.OfType<LanguageLoaderOption>().FirstOrDefault();
        var version = Resolve(item, contentLink!, option?.Language, option?.FallbackToMaster ?? false);
        return version is null ? null : Materialize(item, version);
    }

    private StoredItem? Find(ContentReference? contentLink) =>
        contentLink is not null && !contentLink.IsExternalProvider && _items.TryGetValue(contentLink.ID, out var item) ? item : null;

    private StoredItem FindExisting(ContentReference contentLink) =>
        Find(contentLink) ?? throw new EPiServerException($"Content with id {contentLink} was not found.");

    /// <summary>
    /// A WorkID selects its version; otherwise the current version of the language (null: the
    /// master language), falling back to the master language when asked to.
    /// </summary>
    private static StoredVersion? Resolve(StoredItem item, ContentReference contentLink, CultureInfo? language, bool fallbackToMaster)
    {
        if (contentLink.WorkID > 0)
        {
            return item.Versions.FirstOrDefault(v => v.WorkID == contentLink.WorkID);
        }
        if (!item.Localizable || language is null || IsInvariant(language))
        {
            return Current(item, item.MasterLanguage, contentLink.ResolveVersion) ?? item.Versions.LastOrDefault();
        }
        return Current(item, language, contentLink.ResolveVersion)
            ?? (fallbackToMaster ? Current(item, item.MasterLanguage, contentLink.ResolveVersion) : null);
    }

    /// <summary>The published version of the language, else its latest one.</summary>
    private static StoredVersion? Current(StoredItem item, CultureInfo language, bool latest)
    {
        var branch = item.Versions.Where(v => SameLanguage(v.Language, language)).ToList();
        var published = latest ? null : branch.FirstOrDefault(v => v.Status == VersionStatus.Published && string.IsNullOrEmpty(v.Content.Variation))
            ?? branch.FirstOrDefault(v => v.Status == VersionStatus.Published);
        return published ?? branch.LastOrDefault();
    }

    private static StoredVersion? MasterVersion(StoredItem item, CultureInfo language)
    {
        var branch = item.Versions.Where(v => SameLanguage(v.Language, language)).ToList();
        return branch.FirstOrDefault(v => v.Status == VersionStatus.Published && string.IsNullOrEmpty(v.Content.Variation))
            ?? (branch.Any(v => v.Status == VersionStatus.Published) ? null : branch.FirstOrDefault());
    }

    /// <summary>
    /// A read-only copy of the version with the item's state; a version in another language than
    /// the master takes the language-neutral property values of the master's current version.
    /// </summary>
    private ContentData Materialize(StoredItem item, StoredVersion version)
    {
        var content = (ContentData)version.Content.CreateWritableClone();
        if (item.Localizable && !SameLanguage(version.Language, item.MasterLanguage) && Current(item, item.MasterLanguage, false) is { } master)
        {
            foreach (var property in content.Property.Where(p => !p.IsLanguageSpecific).ToList())
            {
                if (master.Content.Property.Get(property.Name) is { } shared)
                {
                    content.Property.Add(shared.CreateWritableClone());
                }
            }
        }

        content.ContentLink = new ContentReference(item.ID, item.Versionable ? version.WorkID : 0);
        content.ParentLink = item.ParentLink.CreateWritableClone();
        content.ContentGuid = item.Guid;
        content.ContentTypeID = item.ContentTypeID;
        content.Language = version.Language;
        content.MasterLanguage = item.MasterLanguage;
        content.ExistingLanguages = Languages(item);
        content.Status = StatusOf(item, version);
        content.IsPendingPublish = !item.Versions.Any(v => SameLanguage(v.Language, version.Language) && v.Status == VersionStatus.Published);
        content.Created = item.Created;
        content.CreatedBy = item.CreatedBy;
        content.Saved = version.Saved;
        content.ChangedBy = version.SavedBy;
        content.Deleted = item.Deleted;
        content.DeletedBy = item.DeletedBy;
        content.IsBlueprint = IsBlueprint(item);
        content.SecurityResolver = ResolveSecurity;
        content.ResetModified();
        content.MakeReadOnly();
        return content;
    }

    private ContentNode ToNode(StoredItem item)
    {
        var latest = item.Versions.MaxBy(v => v.Saved);
        return new ContentNode
        {
            ContentLink = new ContentReference(item.ID),
            ParentLink = item.ParentLink.CreateWritableClone(),
            ContentGuid = item.Guid,
            ContentTypeID = item.ContentTypeID,
            IsBlueprint = IsBlueprint(item),
            Deleted = item.Deleted,
            DeletedBy = item.DeletedBy,
            Created = item.Created,
            CreatedBy = item.CreatedBy,
            Saved = latest?.Saved ?? item.Created,
            SavedBy = latest?.SavedBy,
            Languages = Languages(item),
            MasterLanguage = item.MasterLanguage,
        };
    }

    private IContentSecurityDescriptor? ResolveSecurity(ContentReference contentLink) =>
        _services.GetService<IContentSecurityRepository>()?.Get(contentLink);

    private static VersionStatus StatusOf(StoredItem item, StoredVersion version) =>
        item.Versionable ? version.Status : VersionStatus.Published;

    private static CultureInfo[] Languages(StoredItem item) =>
        item.Versions.Select(v => v.Language).DistinctBy(l => l.Name, StringComparer.OrdinalIgnoreCase).ToArray();

    private IEnumerable<StoredItem> Children(ContentReference? contentLink) =>
        Find(contentLink) is { } parent ? _items.Values.Where(i => i.ParentLink.ID == parent.ID).OrderBy(i => i.ID).ToList() : [];

    /// <summary>The item and everything below it, parents before children.</summary>
    private IEnumerable<StoredItem> Subtree(StoredItem item)
    {
        yield return item;
        foreach (var child in Children(new ContentReference(item.ID)))
        {
            foreach (var descendant in Subtree(child))
            {
                yield return descendant;
            }
        }
    }

    private bool IsBlueprint(StoredItem item) => IsBelow(item, ContentReference.BlueprintsID);

    private bool IsInWasteBasket(StoredItem item) => item.ID == ContentReference.WasteBasketID || IsBelow(item, ContentReference.WasteBasketID);

    private bool IsBelow(StoredItem item, int ancestorId)
    {
        var seen = new HashSet<int>();
        for (var parent = Find(item.ParentLink); parent is not null && seen.Add(parent.ID); parent = Find(parent.ParentLink))
        {
            if (parent.ID == ancestorId)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsAssetFolderOf(StoredItem folder, StoredItem owner) =>
        typeof(ContentAssetFolder).IsAssignableFrom(folder.ModelType)
        && Current(folder, folder.MasterLanguage, false)?.Content is ContentAssetFolder { } content
        && content.ContentOwnerID == owner.Guid;

    private static bool CanOwnAssets(StoredItem owner) =>
        owner.ID > ContentReference.BlueprintsID
        && (typeof(PageData).IsAssignableFrom(owner.ModelType) || typeof(BlockData).IsAssignableFrom(owner.ModelType));

    private static bool IsInvariant(CultureInfo language) => string.IsNullOrEmpty(language.Name);

    private static bool SameLanguage(CultureInfo left, CultureInfo right) => SameLanguage(left, right.Name);

    private static bool SameLanguage(CultureInfo language, string name) => string.Equals(language.Name, name, StringComparison.OrdinalIgnoreCase);

    // ---- Saving internals ----

    /// <summary>
    /// The version a save writes to, or null for a new one: a new language branch and
    /// ForceNewVersion always get a new version, ForceCurrentVersion the loaded one, and a plain
    /// save the loaded one unless that is (or was) published.
    /// </summary>
    private static StoredVersion? PickVersion(StoredItem item, IContent content, CultureInfo language, SaveAction action)
    {
        var branch = item.Versions.Where(v => SameLanguage(v.Language, language)).ToList();
        if (!item.Versionable)
        {
            return branch.FirstOrDefault();
        }
        if (branch.Count == 0 || action.HasFlag(SaveAction.ForceNewVersion))
        {
            return null;
        }

        var loaded = content.ContentLink.WorkID > 0
            ? branch.FirstOrDefault(v => v.WorkID == content.ContentLink.WorkID)
            : Current(item, language, false);
        if (loaded is null || action.HasFlag(SaveAction.ForceCurrentVersion))
        {
            return loaded;
        }
        return loaded.Status is VersionStatus.Published or VersionStatus.PreviouslyPublished ? null : loaded;
    }

    /// <summary>The version becomes the published one of its language (and variation).</summary>
    private static void Publish(StoredItem item, StoredVersion version)
    {
        foreach (var previous in item.Versions.Where(v => v != version
            && v.Status == VersionStatus.Published
            && SameLanguage(v.Language, version.Language)
            && string.Equals(v.Content.Variation ?? string.Empty, version.Content.Variation ?? string.Empty, StringComparison.Ordinal)))
        {
            previous.Status = VersionStatus.PreviouslyPublished;
        }
    }

    /// <summary>
    /// The rights a save needs, as the API computes them: create (new) or edit, plus publish when
    /// the version is published or scheduled (not for folders); an unchanged version needs publish
    /// only. A new item is checked against its parent and its content type's access list.
    /// </summary>
    private void CheckSaveAccess(IContent content, StatusTransition transition, bool isNew)
    {
        var publishRight = content is ContentFolder ? AccessLevel.NoAccess : AccessLevel.Publish;
        var required = transition.NextStatus is not (VersionStatus.Published or VersionStatus.DelayedPublish)
            ? isNew ? AccessLevel.Create : AccessLevel.Edit
            : isNew ? AccessLevel.Create | publishRight
            : content is IModifiedTrackable { IsModified: false } ? publishRight : AccessLevel.Edit | publishRight;

        if (isNew && ContentTypes.Load(content.ContentTypeID) is { ACL: { } acl } contentType
            && !acl.QueryDistinctAccess(_services.GetService<IPrincipalAccessor>()?.Principal, AccessLevel.Create))
        {
            throw new AccessDeniedException($"You do not have access rights to create content items of type '{contentType.Name}'.")
            {
                RequiredAccessLevel = AccessLevel.Create,
            };
        }

        var evaluator = _services.GetService<IContentAccessEvaluator>();
        if (evaluator is not null && !evaluator.HasAccess(content, null, required))
        {
            throw new AccessDeniedException((isNew ? content.ParentLink : content.ContentLink).ToReferenceWithoutVersion(), required);
        }
    }

    private void CheckAccess(StoredItem item, AccessLevel access, StoredVersion? version = null)
    {
        var evaluator = _services.GetService<IContentAccessEvaluator>();
        version ??= Resolve(item, new ContentReference(item.ID), null, false);
        if (evaluator is not null && version is not null && Materialize(item, version) is IContent content && !evaluator.HasAccess(content, null, access))
        {
            throw new AccessDeniedException(new ContentReference(item.ID), access);
        }
    }

    private static void CheckPersonalization(IContent content)
    {
        if (content.Property.OfType<PropertyContentAreaItem>().Any(p => p.Item?.AllowedRoles?.Any() ?? false))
        {
            throw new NotSupportedException("Personalization is not supported for property of type ContentAreaItem.");
        }
    }

    private void Validate(IContent content, SaveAction action, bool createNewVersion)
    {
        var service = _services.GetService<IContentValidationService>();
        var error = service?.Validate(content, new ContentSaveValidationContext(content, action, createNewVersion))
            .FirstOrDefault();
        if (error is not null)
        {
            throw new ValidationException(error.ErrorMessage);
        }
    }

    /// <summary>Refuses to remove an application's entry point or an ancestor of one.</summary>
    private void CheckEntryPoints(StoredItem item)
    {
        var applications = _services.GetService<IApplicationRepository>()?.ListAsync(CancellationToken.None).GetAwaiter().GetResult() ?? [];
        var subtree = Subtree(item).Select(i => i.ID).ToHashSet();
        if (applications.FirstOrDefault(a => a is IRoutableApplication { EntryPoint: { } entryPoint } && subtree.Contains(entryPoint.ID)) is { } application)
        {
            throw new ApplicationEntryPointException(application);
        }
    }

    private void TrashItem(StoredItem item)
    {
        if (item.ParentLink.ID != ContentReference.WasteBasketID)
        {
            item.RestoreParent = item.ParentLink;
        }
        item.ParentLink = ContentReference.WasteBasket;
        var user = CurrentUser;
        var now = DateTime.UtcNow;
        foreach (var deleted in Subtree(item).Where(i => !i.Deleted.HasValue))
        {
            deleted.Deleted = now;
            deleted.DeletedBy = user;
        }
    }

    private void Remove(StoredItem item)
    {
        _items.Remove(item.ID);
        _ids.Remove(item.Guid);
    }

    /// <summary>Copies the item's current version of each language, then its children.</summary>
    private StoredItem CopyItem(StoredItem source, StoredItem target, string user, DateTime now)
    {
        var children = Children(new ContentReference(source.ID)).ToList();
        var copy = new StoredItem
        {
            ID = ++_lastId,
            Guid = Guid.NewGuid(),
            ContentTypeID = source.ContentTypeID,
            ModelType = source.ModelType,
            ParentLink = new ContentReference(target.ID),
            MasterLanguage = source.MasterLanguage,
            Created = now,
            CreatedBy = user,
        };
        foreach (var language in Languages(source))
        {
            var version = Current(source, language, false)!;
            copy.Versions.Add(new StoredVersion
            {
                WorkID = ++_lastWorkId,
                Language = version.Language,
                Status = version.Status,
                Content = (ContentData)version.Content.CreateWritableClone(),
                Saved = now,
                SavedBy = user,
            });
        }
        _items[copy.ID] = copy;
        _ids[copy.Guid] = copy.ID;
        foreach (var child in children)
        {
            CopyItem(child, copy, user, now);
        }
        return copy;
    }

    // ---- Seeding and instances ----

    private void EnsureSeeded()
    {
        if (_seeded)
        {
            return;
        }
        lock (_lock)
        {
            if (_seeded)
            {
                return;
            }
            _seeded = true;
            var types = ContentTypes;
            var folderType = types.Load(ContentTypeRepository.ContentFolderGuid)?.ID ?? 0;
            AddItem(new PageData(), ContentReference.RootPageID, new Guid("43f936c99b234ea397b261c538ad07c9"), types.Load(ContentTypeRepository.RootPageGuid)?.ID ?? 0, 0, "Root", string.Empty);
            AddItem(new PageData(), ContentReference.WasteBasketID, new Guid("2f40ba47f4fc47aea2440b909d4cf988"), types.Load(ContentTypeRepository.RecycleBinGuid)?.ID ?? 0, ContentReference.RootPageID, "Recycle Bin", string.Empty);
            AddItem(new ContentFolder(), ContentReference.GlobalAssetsID, new Guid("e56f85d0e8334e02976a2d11fe4d598c"), folderType, ContentReference.RootPageID, "Global Assets", string.Empty);
            AddItem(new ContentFolder(), ContentReference.ContentAssetsID, new Guid("99d5752961f247c080c0f91eca6af1ac"), folderType, ContentReference.RootPageID, "Content Assets", string.Empty);
            AddItem(new ContentFolder(), ContentReference.BlueprintsID, new Guid("02b151407e694ac7a7ef838cf1908458"), folderType, ContentReference.RootPageID, "Blueprints", string.Empty);
        }
    }

    /// <summary>Stores a language-neutral, published item the store creates itself.</summary>
    private StoredItem AddItem(ContentData content, int id, Guid guid, int contentTypeId, int parentId, string name, string user)
    {
        var now = DateTime.UtcNow;
        content.Name = name;
        content.ContentTypeID = contentTypeId;
        content.StartPublish = now;
        var item = new StoredItem
        {
            ID = id,
            Guid = guid,
            ContentTypeID = contentTypeId,
            ModelType = content.GetType(),
            ParentLink = new ContentReference(parentId),
            Created = now,
            CreatedBy = user,
        };
        item.Versions.Add(new StoredVersion
        {
            WorkID = item.Versionable ? ++_lastWorkId : 0,
            Status = VersionStatus.Published,
            Content = content,
            Saved = now,
            SavedBy = user,
        });
        _items[id] = item;
        _ids[guid] = id;
        return item;
    }

    /// <summary>
    /// The model class for a content type: the class of its base (pages, experiences, blocks,
    /// sections, folders and media).
    /// </summary>
    private static ContentData CreateInstance(ContentType contentType)
    {
        if (contentType.GUID == ContentTypeRepository.ContentAssetFolderGuid)
        {
            return new ContentAssetFolder();
        }

        return contentType.Base.ToString().ToLowerInvariant() switch
        {
            "experience" => new ExperienceData(),
            "section" => new SharedSectionData(),
            "block" => new SharedBlockData(),
            "folder" => new ContentFolder(),
            "image" => new ImageData(),
            "video" => new VideoData(),
            "media" => new MediaData(),
            _ => new PageData(),
        };
    }
}
