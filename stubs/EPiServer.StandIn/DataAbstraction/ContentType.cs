/*
 * Stand-in for the CMS framework: a content type - its identity, base, texts, access list,
 * composition behaviours, contracts and property definitions. The content type store assigns ID
 * and the Created/Saved stamps on save and writes them back into the saved instance.
 */
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

public class ContentType
{
    public int ID { get; internal set; }

    public Guid GUID { get; set; }

    /// <summary>The unique name (matched ignoring case).</summary>
    public string Name { get; set; }

    public ContentTypeBase Base { get; set; }

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public int SortOrder { get; set; }

    public DateTime? Created { get; internal set; }

    public string? CreatedBy { get; internal set; }

    public DateTime? Saved { get; internal set; }

    public string? SavedBy { get; internal set; }

    /// <summary>The model class of a type defined in code; null for types defined through the API.</summary>
    public Type? ModelType { get; }

    /// <summary>The system that owns the type, if any (such as a content source).</summary>
    public string? Source { get; }

    public IEnumerable<CompositionBehavior> CompositionBehaviors { get; set; } = [];

    public IEnumerable<ContentTypeReference> Contracts { get; set; } = [];

    public bool IsContract { get; set; }

    /// <summary>Whether items of the type can be created; contracts are not available.</summary>
    public bool IsAvailable { get; set; } = true;

    /// <summary>Who may create items of the type; null lets anyone.</summary>
    public AccessControlList? ACL { get; set; }

    /// <summary>File extensions media of the type accept; empty accepts any.</summary>
    public string[] SupportedMediaExtensions { get; set; } = [];

    public IList<PropertyDefinition> PropertyDefinitions { get; private set; } = new List<PropertyDefinition>();

    /// <summary>A deep copy, property definitions and access list included.</summary>
    public ContentType CreateWritableClone()
    {
        var clone = (ContentType)MemberwiseClone();
        clone.CompositionBehaviors = CompositionBehaviors.ToList();
        clone.Contracts = Contracts.ToList();
        clone.ACL = (AccessControlList?)ACL?.CreateWritableClone();
        clone.SupportedMediaExtensions = [.. SupportedMediaExtensions];
        clone.PropertyDefinitions = PropertyDefinitions.Select(p => p.Copy()).ToList();
        return clone;
    }

    public ContentTypeReference ToReference() => new(GUID) { Name = Name };
}
