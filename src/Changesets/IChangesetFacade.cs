/*
 * Changesets get the standard CRUD operations plus paged listing with changeset-specific options.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal interface IChangesetFacade : IStandardCrudFacade<Changeset>
{
    Task<IPagedEnumerable<Changeset>> ListAsync(ListChangesetOptions options, CancellationToken cancellationToken = default);
}
