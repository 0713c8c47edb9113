/*
 * A display template for composition nodes, base types or content types, with its settings by
 * key.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class DisplayTemplate : IResource
{
    public DisplayTemplate()
    {
    }

    public DisplayTemplate(string key)
    {
        Key = key;
    }

    public string Key { get; set; }

    public string DisplayName { get; set; }

    public string? NodeType { get; set; }

    public ContentBaseType? BaseType { get; set; }

    public string? ContentType { get; set; }

    public bool IsDefault { get; set; }

    public DateTimeOffset Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string? LastModifiedBy { get; set; }

    public Dictionary<string, DisplaySetting> Settings { get; set; } = [];
}
