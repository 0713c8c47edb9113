/*
 * Stand-in for the CMS framework: the base class of content models (pages, blocks, media, folders).
 * It holds the properties and, for the classes that are content items, the state of the loaded
 * version: references, language, status, dates and stamps. The content store fills that state when
 * it hands an instance out read-only; CreateWritableClone gives a deep, writable copy. Changing a
 * value through a setter or a property marks the instance modified.
 */
using System.Globalization;
using EPiServer.ContentBindings;
using EPiServer.Data.Entity;
using EPiServer.Security;

namespace EPiServer.Core;

public class ContentData : IContentData, IReadOnly
{
    private PropertyDataCollection _property = new();
    private bool _modified;
    private string _name = string.Empty;
    private string? _routeSegment;
    private DateTime? _startPublish;
    private DateTime? _stopPublish;
    private string? _variation;
    private ContentBinding? _binding;

    public virtual PropertyDataCollection Property => _property;

    public bool IsReadOnly { get; private set; }

    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;

    public Guid ContentGuid { get; set; }

    public int ContentTypeID { get; set; }

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public bool IsDeleted => Deleted.HasValue;

    /// <summary>The language of this version; the invariant culture for language-neutral content.</summary>
    public CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;

    public CultureInfo MasterLanguage { get; set; } = CultureInfo.InvariantCulture;

    public IEnumerable<CultureInfo> ExistingLanguages { get; set; } = [];

    public VersionStatus Status { get; set; } = VersionStatus.NotCreated;

    public bool IsPendingPublish { get; set; } = true;

    public DateTime? StartPublish
    {
        get => _startPublish;
        set => Set(ref _startPublish, value);
    }

    public DateTime? StopPublish
    {
        get => _stopPublish;
        set => Set(ref _stopPublish, value);
    }

    public string? Variation
    {
        get => _variation;
        set => Set(ref _variation, value);
    }

    public string? RouteSegment
    {
        get => _routeSegment;
        set => Set(ref _routeSegment, value);
    }

    public ContentBinding? Binding
    {
        get => _binding;
        set => Set(ref _binding, value);
    }

    public DateTime Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime Saved { get; set; }

    public string ChangedBy { get; set; } = string.Empty;

    public DateTime? Deleted { get; set; }

    public string? DeletedBy { get; set; }

    public bool IsBlueprint { get; set; }

    /// <summary>True when a value was changed since the instance was handed out.</summary>
    public bool IsModified => _modified || Property.Any(p => p.IsModified);

    /// <summary>Gives the access control list of a content item; set by the content store.</summary>
    internal Func<ContentReference, IContentSecurityDescriptor?>? SecurityResolver { get; set; }

    /// <summary>The list of the item, or of its parent while the item is not stored.</summary>
    public IContentSecurityDescriptor GetSecurityDescriptor()
    {
        var link = ContentReference.IsNullOrEmpty(ContentLink) ? ParentLink : ContentLink;
        if (SecurityResolver?.Invoke(link) is { } descriptor)
        {
            return descriptor;
        }

        var unrestricted = new ContentAccessControlList(link);
        unrestricted.AddEntry(new AccessControlEntry(EveryoneRole.RoleName, AccessLevel.FullAccess, SecurityEntityType.Role));
        return unrestricted;
    }

    public virtual object CreateWritableClone()
    {
        var clone = (ContentData)MemberwiseClone();
        clone._property = _property.CreateWritableClone();
        clone.ContentLink = ContentLink?.CreateWritableClone()!;
        clone.ParentLink = ParentLink?.CreateWritableClone()!;
        clone.ExistingLanguages = ExistingLanguages.ToArray();
        clone.IsReadOnly = false;
        clone.ResetModified();
        return clone;
    }

    /// <summary>Marks the instance unchanged, properties included.</summary>
    internal void ResetModified()
    {
        _modified = false;
        foreach (var property in _property)
        {
            property.IsModified = false;
        }
    }

    internal void MakeReadOnly() => IsReadOnly = true;

    protected void MarkModified() => _modified = true;

    internal void SetProperties(PropertyDataCollection properties) => _property = properties;

    private void Set<T>(ref T field, T value)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            _modified = true;
        }
    }
}
