/*
 * The definition of the items of an array property: their type, format and validation settings.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ArrayItem
{
    public PropertyDataType Type { get; set; }

    public string Format { get; set; }

    public string ContentType { get; set; }

    /// <summary>
    /// The setter swaps a null assignment for a new empty list, so AllowedTypes is never null and
    /// readers need no null check.
    /// </summary>
    public IList<string> AllowedTypes { get; set => field = value ?? []; } = [];

    /// <summary>
    /// Same null-to-empty rule as AllowedTypes.
    /// </summary>
    public IList<string> RestrictedTypes { get; set => field = value ?? []; } = [];

    public PropertyMatchedValue? Minimum { get; set; }

    public PropertyMatchedValue? Maximum { get; set; }

    public int? MinLength { get; set; }

    public int? MaxLength { get; set; }

    public string? Pattern { get; set; }

    /// <summary>
    /// Unlike the type lists, this stays null when unset or assigned null.
    /// </summary>
    public IList<EnumerationValue>? Enum { get; set; }

    public IDictionary<string, object>? EditorSettings { get; set; }
}
