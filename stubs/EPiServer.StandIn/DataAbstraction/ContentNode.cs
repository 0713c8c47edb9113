/*
 * Stand-in for the CMS framework: the language-independent node of a content item: where it sits
 * in the tree, its type, languages and stamps.
 */
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class ContentNode
{
    /// <summary>The item, without a version.</summary>
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;

    public Guid ContentGuid { get; set; }

    public int ContentTypeID { get; set; }

    public bool IsBlueprint { get; set; }

    public DateTime? Deleted { get; set; }

    public string? DeletedBy { get; set; }

    public DateTime Created { get; set; }

    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>When any version of the item was last saved.</summary>
    public DateTime Saved { get; set; }

    public string? SavedBy { get; set; }

    /// <summary>The item's language branches; the invariant culture alone for language-neutral content.</summary>
    public IEnumerable<CultureInfo> Languages { get; set; } = [];

    public CultureInfo? MasterLanguage { get; set; }
}
