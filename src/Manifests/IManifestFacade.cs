/*
 * Exports and imports a whole manifest, each driven by its own context.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal interface IManifestFacade
{
    Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default);
}
