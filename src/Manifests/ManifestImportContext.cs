/*
 * Carries the manifest being imported and the data-loss-warning flag, validates the manifest
 * through the base context, and by default answers 200 OK with the import result.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal class ManifestImportContext : CommandContext<ManifestImportResult>
{
    public required Manifest Manifest { get; init; }
    public bool IgnoreDataLossWarnings { get; init; }

    public bool ValidateModel() => base.ValidateModel(Manifest);

    protected override IActionResult CreateDefaultResult() => new OkObjectResult(Result);
}
