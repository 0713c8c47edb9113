/*
 * Stand-in for the CMS framework: a content source - where external items come from, the content
 * type they get ("_" + SourceType) and how their key and name are read.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.ContentSources;

public class ContentSourceModel
{
    public string Key { get; set; }

    public string SourceKey { get; set; }

    public string SourceType { get; set; }

    public string Type { get; set; }

    public string? DisplayName { get; set; }

    public GuidFormat? KeyFormat { get; set; }

    public IDictionary<string, string> PropertyMappings { get; set; } = new Dictionary<string, string>();

    public ContentTypeBase ContentTypeBase { get; set; }

    public Guid? ContentTypeGuid { get; set; }

    public DateTime? Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime? Saved { get; set; }

    public string? SavedBy { get; set; }

    /// <summary>
    /// A copy whose property mappings can change without touching this instance.
    /// </summary>
    internal ContentSourceModel Copy()
    {
        var copy = (ContentSourceModel)MemberwiseClone();
        copy.PropertyMappings = new Dictionary<string, string>(PropertyMappings);
        return copy;
    }
}
