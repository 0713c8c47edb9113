/*
 * Display templates get the standard CRUD operations, paged listing with common list options, and
 * import from a manifest section.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.DisplayTemplates;

internal interface IDisplayTemplateFacade : IStandardCrudFacade<DisplayTemplate>
{
    Task<IPagedEnumerable<DisplayTemplate>> ListAsync(ListOptions options, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestSectionImportContext<DisplayTemplate> context, CancellationToken cancellationToken = default);
}
