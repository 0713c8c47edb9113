/*
 * Stand-in for the CMS framework: how content of a target type is filled from content of a source
 * type, property by property.
 */
namespace EPiServer.ContentBindings;

public class ContentBindingDefinition
{
    public string Key { get; set; }

    public Guid SourceContentType { get; set; }

    public Guid TargetContentType { get; set; }

    public IList<PropertyBindingDefinition> PropertyBindingDefinitions { get; set; } = new List<PropertyBindingDefinition>();

    public DateTime? Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime? Saved { get; set; }

    public string? SavedBy { get; set; }

    /// <summary>
    /// A copy whose property bindings list can change without touching this instance.
    /// </summary>
    internal ContentBindingDefinition Copy()
    {
        var copy = (ContentBindingDefinition)MemberwiseClone();
        copy.PropertyBindingDefinitions = PropertyBindingDefinitions.ToList();
        return copy;
    }
}
