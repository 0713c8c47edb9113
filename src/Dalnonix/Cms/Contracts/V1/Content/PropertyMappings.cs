/*
 * Which source properties a content source reads an item's key and display name from, and the
 * text format of its keys.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class PropertyMappings
{
    public string? Key { get; set; }

    public string? DisplayName { get; set; }

    public KeyFormat? KeyFormat { get; set; }
}
