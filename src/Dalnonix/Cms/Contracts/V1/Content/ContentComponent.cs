/*
 * A component placed in a content area or a composition: either a reference to shared content or
 * inline properties of a content type, with its display settings and segments.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentComponent : ContentData
{
    public ContentReference? Reference { get; set; }

    public string? ContentType { get; set; }

    public string? DisplayName { get; set; }

    public string? DisplayOption { get; set; }

    public IList<string>? Segments { get; set; }

    public string? SegmentationGroup { get; set; }
}
