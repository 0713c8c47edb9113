/*
 * Exposes the manifest at the controller route to callers who meet the cms-admin-policy. GET
 * builds an export context from query options, and POST builds an import context from the body and
 * a header. Each hands its context to the facade and returns whatever result the context produces.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

[ApiController]
[Route("[controller]")]
[Authorize(Policy = "cms-admin-policy")]
internal class ManifestController : ControllerBase
{
    private readonly IManifestFacade _facade;

    public ManifestController(IManifestFacade facade)
    {
        _facade = facade;
    }

    [HttpGet]
    [Produces<Manifest>]
    [CommaSeparatedQueryString(["sections"])]
    public async Task<IActionResult> Export(
        [FromQuery] IEnumerable<ManifestSection>? sections = null,
        [FromQuery] bool includeReadOnly = false,
        CancellationToken cancellationToken = default)
    {
        var context = new ManifestExportContext
        {
            Sections = sections?.ToList(),
            IncludeReadOnly = includeReadOnly,
        };
        await _facade.ExportAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    [HttpPost]
    [ProducesResponseType<ManifestImportResult>(200)]
    [ProducesResponseType(202)]
    public async Task<IActionResult> Import([FromBody, ValidateNever] Manifest manifest,
        [FromHeader(Name = "cms-ignore-data-loss-warnings")] bool ignoreDataLossWarnings = false,
        CancellationToken cancellationToken = default)
    {
        var context = new ManifestImportContext { Manifest = manifest, IgnoreDataLossWarnings = ignoreDataLossWarnings };
        await _facade.ImportAsync(context, cancellationToken);
        return context.ToActionResult();
    }
}
