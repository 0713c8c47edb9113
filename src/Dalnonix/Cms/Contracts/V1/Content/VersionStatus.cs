/*
 * The status of a content version. Value 0 means unset: a new version may leave it unset, and
 * internal statuses with no public counterpart map to it.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<VersionStatus>))]
public enum VersionStatus
{
    None = 0,
    Draft,
    Ready,
    Published,
    PreviouslyPublished,
    Scheduled,
    Rejected,
    InReview,
}
