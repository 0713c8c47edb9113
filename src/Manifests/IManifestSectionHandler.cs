/*
 * Handles the single manifest section named by Section. It takes the same export and import
 * contexts as the whole-manifest facade.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;


internal interface IManifestSectionHandler
{
    Dalnonix.Cms.Contracts.V1.Content.ManifestSection Section { get; }
    Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default);
    Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default);
}
