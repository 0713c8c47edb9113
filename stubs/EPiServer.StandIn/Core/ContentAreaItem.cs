/*
 * Stand-in for the CMS framework: one entry of a content area, either a reference to existing
 * content (by link or GUID) or an inline block, with its render settings and personalization.
 */
namespace EPiServer.Core;

public class ContentAreaItem
{
    public ContentReference? ContentLink { get; set; }

    public Guid ContentGuid { get; set; }

    public BlockData? InlineBlock { get; set; }

    /// <summary>Rendering attributes such as the display option or an inline block's name.</summary>
    public IDictionary<string, string> RenderSettings { get; } = new Dictionary<string, string>();

    /// <summary>Visitor group IDs the item is shown to; null shows it to everyone.</summary>
    public IEnumerable<string>? AllowedRoles { get; set; }

    public string? ContentGroup { get; set; }

    internal ContentAreaItem Copy()
    {
        var copy = new ContentAreaItem
        {
            ContentLink = ContentLink?.CreateWritableClone(),
            ContentGuid = ContentGuid,
            InlineBlock = InlineBlock is null ? null : PropertyValueCloner.CloneBlock(InlineBlock),
            AllowedRoles = AllowedRoles?.ToArray(),
            ContentGroup = ContentGroup,
        };
        foreach (var (key, value) in RenderSettings)
        {
            copy.RenderSettings[key] = value;
        }
        return copy;
    }
}
