/*
 * The definition of one property of a content type: its data type and format, display and
 * indexing settings, and validation settings. The names of the validation members are also the
 * setting keys the validation mapper checks.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentTypeProperty
{
    public PropertyDataType Type { get; set; }

    public string Format { get; set; }

    public string ContentType { get; set; }

    public ArrayItem? Items { get; set; }

    public IList<string> AllowedTypes { get; set => field = value ?? []; } = [];

    public IList<string> RestrictedTypes { get; set => field = value ?? []; } = [];

    public string? Group { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public bool IsLocalized { get; set; }

    public bool IsRequired { get; set; }

    public int SortOrder { get; set; }

    public IndexingType IndexingType { get; set; }

    public PropertyDisplayMode DisplayMode { get; set; }

    public PropertyMatchedValue? Minimum { get; set; }

    public PropertyMatchedValue? Maximum { get; set; }

    public int? MinItems { get; set; }

    public int? MaxItems { get; set; }

    public int? MinLength { get; set; }

    public int? MaxLength { get; set; }

    public string? Pattern { get; set; }

    public IList<EnumerationValue>? Enum { get; set; }

    public IDictionary<string, object>? EditorSettings { get; set; }
}
