/*
 * Options for copying content, giving an optional container and owner, each validated as a content
 * key.
 */
using Dalnonix.Cms.Contracts.V1.Content.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content;

internal record CopyContentOptions
{
    /// <summary>
    /// Shared instance with both targets unset.
    /// </summary>
    public static readonly CopyContentOptions Default = new();

    [ContentKey]
    public string? Container { get; init; }

    [ContentKey]
    public string? Owner { get; init; }
}
