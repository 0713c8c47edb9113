/*
 * Holds a query for paged previews of one version of a content item, with helpers for the empty
 * and not-found outcomes.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for querying previews of a content item version.
/// </summary>
internal sealed class ContentPreviewQueryContext : ListQueryContext<Preview>
{
    /// <summary>
    /// The content item key.
    /// </summary>
    public required string? Key { get; init; }

    /// <summary>
    /// The content item version (pointer) to retrieve a preview of.
    /// </summary>
    public required string? Version {  init; get; }

    /// <summary>
    /// Sets Result to an empty paged list.
    /// </summary>
    public void Empty()
    {
        Result = Dalnonix.Cms.Service.V1.Models.PagedEnumerable.Empty<Preview>();
    }

    /// <inheritdoc />
    public void NotFound()
    {
        // The message names both the key and the version, since either may be the part that was
        // not found.
        NotFound($"Unable to find content with key '{Key}' and version '{Version}'.");
    }
}
