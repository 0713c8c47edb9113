/*
 * Holds the changeset key for an item listing and offers two outcomes: an empty page of items, or
 * not found with a message naming the key.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal sealed class ChangesetItemListQueryContext : ListQueryContext<ChangesetItem>
{
    public required string Key { get; init; }

    public void Empty() =>
        Result = PagedEnumerable.Empty<ChangesetItem>();

    public void ChangesetNotFound() =>
        NotFound($"Unable to find a changeset with the provided key '{Key}'.");
}
