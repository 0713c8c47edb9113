/*
 * The body of a create-content request: the new item's key, content type, container or owner,
 * optional blueprint and its initial version.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class NewContent
{
    public string? Key { get; set; }

    public string ContentType { get; set; }

    public string? Container { get; set; }

    public string? Owner { get; set; }

    public string? Blueprint { get; set; }

    public ContentVersion InitialVersion { get; set; } = new();
}
