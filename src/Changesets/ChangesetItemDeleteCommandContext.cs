/*
 * Names the item to remove by changeset key, content key and version. Its not-found result quotes
 * all three, so the caller can see which lookup failed.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal sealed class ChangesetItemDeleteCommandContext : CommandContext<ChangesetItem>
{
    public required string Changeset { get; init; }
    public required string Content { get; init; }
    public required string Version { get; init; }

    public void NotFound() =>
        NotFound($"No item for changeset '{Changeset}' with content '{Content}' and version '{Version}' could be found.");
}
