/*
 * Stand-in for the CMS framework: one property of a content type. The content type store assigns
 * ID, ContentTypeID and Saved when the content type is saved.
 */
using EPiServer.Core;
using EPiServer.SpecializedProperties;

namespace EPiServer.DataAbstraction;

public class PropertyDefinition
{
    public int ID { get; internal set; }

    public string Name { get; set; }

    public int ContentTypeID { get; set; }

    /// <summary>The content type of a block property, or of the items a content reference may point to.</summary>
    public ContentTypeReference? ItemTypeReference { get; set; }

    public PropertyDefinitionType Type { get; set; }

    public PropertyDefinitionKind Kind { get; set; } = PropertyDefinitionKind.Value;

    public TabDefinition? Tab { get; set; }

    public string? EditCaption { get; set; }

    public string? HelpText { get; set; }

    public bool LanguageSpecific { get; set; }

    public bool Required { get; set; }

    public int FieldOrder { get; set; }

    public IndexingType IndexingType { get; set; }

    public bool DisplayEditUI { get; set; } = true;

    /// <summary>The ID of the property settings container that holds this property's settings.</summary>
    public Guid SettingsID { get; set; }

    /// <summary>True for properties the system defines on every content type of a base.</summary>
    public bool IsSystemProperty { get; internal set; }

    public DateTime? Saved { get; internal set; }

    /// <summary>Classes whose values are structures rather than simple values.</summary>
    private static readonly HashSet<Type> Structured =
        [typeof(PropertyContentAreaItem), typeof(PropertyLinkItem), typeof(PropertyContentArea), typeof(PropertyLinkCollection)];

    /// <summary>
    /// Whether values can be indexed for search: simple values (numbers, dates, text, references),
    /// not blocks, content areas, links, categories or JSON.
    /// </summary>
    public bool IsIndexable() => Type is { } type
        && type.DataType is PropertyDataType.Boolean or PropertyDataType.Number or PropertyDataType.FloatNumber
            or PropertyDataType.Date or PropertyDataType.String or PropertyDataType.LongString
            or PropertyDataType.PageReference or PropertyDataType.ContentReference or PropertyDataType.PageType
        && !Structured.Contains(type.DefinitionType);

    internal PropertyDefinition Copy()
    {
        var copy = (PropertyDefinition)MemberwiseClone();
        copy.Tab = Tab?.CreateWritableClone();
        return copy;
    }
}
