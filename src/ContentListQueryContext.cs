/*
 * Holds a query for a paged list of content items under a key, filtered by content types, with
 * helpers for the empty and not-found outcomes.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for querying list of content items.
/// </summary>
internal sealed class ContentListQueryContext : ListQueryContext<ContentNode>
{
    /// <summary>
    /// The content item key.
    /// </summary>
    public required string? Key { get; init; }

    /// <summary>
    /// Sets Result to an empty paged list.
    /// </summary>
    public void Empty()
    {
        // An empty page is a valid result, unlike NotFound, which reports a missing item.
        Result = Dalnonix.Cms.Service.V1.Models.PagedEnumerable.Empty<ContentNode>();
    }

    /// <inheritdoc />
    public void NotFound()
    {
        NotFound($"Unable to find content item with key '{Key}'.");
    }

    /// <summary>
    /// List of content types to include.
    /// </summary>
    public List<string> ContentTypes { get; init; } = [];
}
