/*
 * Content type bindings get the standard CRUD operations plus paged listing with common list
 * options.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;

internal interface IContentTypeBindingFacade : IStandardCrudFacade<ContentTypeBinding>
{
    Task<IPagedEnumerable<ContentTypeBinding>> ListAsync(ListOptions options, CancellationToken cancellationToken = default);
}
