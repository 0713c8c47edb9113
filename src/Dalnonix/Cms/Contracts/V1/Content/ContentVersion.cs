/*
 * One version of a content item in one locale: its status, publishing dates, routing, media,
 * composition and property values. Request body, multipart part and merge-patch target.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentVersion : ContentData
{
    public string? Key { get; set; }

    public string ContentType { get; set; }

    public string? Locale { get; set; }

    /// <summary>
    /// The numeric version id as text.
    /// </summary>
    public string? Version { get; set; }

    public string? Variation { get; set; }

    public string? DisplayName { get; set; }

    public DateTimeOffset? Published { get; set; }

    public DateTimeOffset? Expired { get; set; }

    public string? RouteSegment { get; set; }

    public string? SimpleRoute { get; set; }

    public VersionStatus Status { get; set; }

    public DateTimeOffset? DelayPublishUntil { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }

    public MediaData? Media { get; set; }

    public CompositionNode? Composition { get; set; }
}
