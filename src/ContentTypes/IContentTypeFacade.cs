/*
 * Content types get the standard CRUD operations, listing with type-specific options, and import
 * from a manifest section.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes;

internal interface IContentTypeFacade : IStandardCrudFacade<ContentType>
{
    Task<IPagedEnumerable<ContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestSectionImportContext<ContentType> context, CancellationToken cancellationToken = default);
}
