/*
 * Options for publishing: an optional delay time and a force flag, and Default leaves both unset.
 */
namespace Dalnonix.Cms.Service.V1.Content;

internal record PublishContentOptions
{
    public static readonly PublishContentOptions Default = new();

    public DateTimeOffset? DelayUntil { get; init; }

    public bool Force { get; init; }
}
