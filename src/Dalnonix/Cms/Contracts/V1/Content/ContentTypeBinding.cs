/*
 * A binding from one content type to another, with the property mappings by target property.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentTypeBinding
{
    public string Key { get; set; }

    public string From { get; set; }

    public string To { get; set; }

    public Dictionary<string, PropertyMapping> PropertyMappings { get; set; } = [];

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
