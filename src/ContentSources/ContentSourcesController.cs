/*
 * Exposes listing, creation and update of content sources over HTTP to callers allowed by
 * cms-admin-policy, and hands all work to the injected facade. Create and Patch build a command
 * context from the bound input, SkipValidation flag, preconditions and Prefer preference. The
 * facade records its outcome on that context, and ToActionResult turns the context into the
 * response. The inherited Create and Patch signatures are overridden and hidden from routing, so
 * they lead into the versions that take a SkipValidation argument.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.ContentSources;

[ApiController]
[Route("[controller]")]
[Authorize(Policy = "cms-admin-policy")]
internal class ContentSourcesController(IContentSourceFacade facade) : StandardCrudController<ContentSource>(facade)
{
    private IContentSourceFacade _facade = facade;

    [HttpGet]
    [Produces<Page<ContentSource>>]
    public async Task<IActionResult> ListAsync([FromQuery] ListOptions options, CancellationToken cancellationToken)
    {
        var contentSources = await _facade.ListAsync(options, cancellationToken);

        return Ok(contentSources);
    }

    [HttpPost]
    [ProducesResponseType<ContentSource>(StatusCodes.Status201Created)]
    [ResponseChangeTrackingHeaderSupport]
    public virtual async Task<IActionResult> Create([ValidateNever] ContentSource contentSource, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        // The context carries both input and outcome: the facade records the created resource,
        // model errors or a conflict on it, so CreateAsync returns nothing.
        var context = new CreateCommandContext<ContentSource>()
        {
            Input = contentSource, Prefer = prefer, SkipValidation = skipValidation
        };
        await _facade.CreateAsync(context, cancellationToken);
        return context.ToActionResult();
    }


    [HttpPatch("{key}")]
    [Consumes("application/merge-patch+json")]
    [ProducesResponseType<ContentSource>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ResponseChangeTrackingHeaderSupport]
    public virtual async Task<IActionResult> Patch(string key, [ValidateNever] JsonPatchModel<ContentSource> patch, SkipValidation skipValidation, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        // The facade checks preconditions only after confirming the resource exists, so a missing
        // key gives not found before any precondition failure.
        var context = new PatchCommandContext<ContentSource>()
        {
            Key = key, Preconditions = preconditions, Prefer = prefer, Patch = patch, SkipValidation = skipValidation
        };
        await _facade.PatchAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    /// <summary>
    /// NonAction keeps this override off the routes, so only the overload taking SkipValidation is
    /// an endpoint; callers of the base signature get full validation through SkipValidation.None.
    /// </summary>
    [NonAction]
    public override Task<IActionResult> Create([ValidateNever] ContentSource resource, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        return Create(resource, SkipValidation.None, prefer, cancellationToken);
    }

    /// <summary>
    /// Same redirection for patching: the inherited signature skips no validation.
    /// </summary>
    [NonAction]
    public override Task<IActionResult> Patch(string key, [ValidateNever] JsonPatchModel<ContentSource> patch, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        return Patch(key, patch, SkipValidation.None, preconditions, prefer, cancellationToken);
    }
}
