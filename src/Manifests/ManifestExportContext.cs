/*
 * Holds export options: a null Sections list means every section, IncludeReadOnly is available to
 * handlers through the context, and the default response is 200 OK with the manifest.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal class ManifestExportContext : CommandContext<Manifest>
{
    public bool IncludeReadOnly { get; init; }
    public List<ManifestSection>? Sections { get; init; }

    protected override IActionResult CreateDefaultResult() => new OkObjectResult(Result);
}
