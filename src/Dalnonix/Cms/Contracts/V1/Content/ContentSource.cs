/*
 * An external content source whose items appear as content of a base type.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentSource
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public string SourceKey { get; set; }

    public string SourceType { get; set; }

    public string Type { get; set; }

    public ContentBaseType BaseType { get; set; }

    public PropertyMappings PropertyMappings { get; set; } = new();

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
