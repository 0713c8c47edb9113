/*
 * Locales get the standard CRUD operations, paged listing with common options, and import from a
 * manifest section.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Locales;

internal interface ILocalesFacade : IStandardCrudFacade<Locale>
{
    Task<IPagedEnumerable<Locale>> ListAsync(ListOptions options, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestSectionImportContext<Locale> context, CancellationToken cancellationToken = default);
}
