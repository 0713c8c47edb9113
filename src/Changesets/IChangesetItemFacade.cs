/*
 * Changeset items are addressed by changeset, item key and version together. They can be listed,
 * created and deleted through contexts; no patch operation is declared.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal interface IChangesetItemFacade
{
    Task<ChangesetItem?> GetAsync(string changeset, string key, string version, CancellationToken cancellationToken = default);
    Task ListAsync(ChangesetItemListQueryContext context, CancellationToken cancellationToken = default);
    Task CreateAsync(ChangesetItemCreateCommandContext context, CancellationToken cancellationToken = default);
    Task DeleteAsync(ChangesetItemDeleteCommandContext context, CancellationToken cancellationToken = default);
}
