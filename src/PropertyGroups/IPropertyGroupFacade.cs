/*
 * Property groups get the standard CRUD operations, plus listing with group-specific options and
 * import from a manifest section.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.PropertyGroups;

internal interface IPropertyGroupFacade : IStandardCrudFacade<PropertyGroup>
{
    Task<IPagedEnumerable<PropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestSectionImportContext<PropertyGroup> context, CancellationToken cancellationToken = default);
}
