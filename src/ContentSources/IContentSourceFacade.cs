/*
 * Content sources get the standard CRUD operations plus paged listing with common list options.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ContentSources;

internal interface IContentSourceFacade : IStandardCrudFacade<ContentSource>
{
    Task<IPagedEnumerable<ContentSource>> ListAsync(ListOptions options, CancellationToken cancellationToken = default);
}
