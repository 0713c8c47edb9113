/*
 * A content type: its base type, display texts, which types it may contain, composition
 * behaviors, contracts, access rights and property definitions. Property names compare without
 * regard to case.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentType : IResource
{
    private IDictionary<string, ContentTypeProperty> _properties = new Dictionary<string, ContentTypeProperty>(StringComparer.OrdinalIgnoreCase);

    public string Key { get; set; }

    public ContentBaseType? BaseType { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public string? Source { get; set; }

    public int SortOrder { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }

    /// <summary>
    /// Keys or base types of the content types allowed below this one; "*" allows any.
    /// </summary>
    public List<string> MayContainTypes { get; set; } = [];

    public List<string> MediaFileExtensions { get; set; } = [];

    public List<CompositionBehavior> CompositionBehaviors { get; set; } = [];

    public List<string> Contracts { get; set; } = [];

    public bool IsContract { get; set; }

    /// <summary>
    /// Null means the default access list.
    /// </summary>
    public List<SecurityIdentity>? AccessRights { get; set; }

    public IDictionary<string, ContentTypeProperty> Properties
    {
        get => _properties;
        set => _properties = value is null ? null! : new Dictionary<string, ContentTypeProperty>(value, StringComparer.OrdinalIgnoreCase);
    }
}
