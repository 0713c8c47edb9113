/*
 * Routes GET, POST, PATCH and DELETE for the access rights on a resource addressed by type and
 * content key, limited to the admin policy and gated by an experimental flag. Each write action
 * packs the route values, the body or patch and the client's response preference into a command
 * context. It lets the facade fill that context with results or problems, then turns the context
 * into the HTTP response. A null result from the facade on a read becomes 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Content.AccessRights;

using AccessRights = Dalnonix.Cms.Contracts.V1.Content.AccessRights;

[ApiController]
[Route("[controller]")]
[Authorize(Policy = "cms-admin-policy")]
[ExperimentalApi("api_v1_access_rights_enabled")]
internal class AccessRightsController : ControllerBase
{
    private readonly IAccessRightsFacade _facade;

    public AccessRightsController(IAccessRightsFacade facade)
    {
        _facade = facade;
    }

    [HttpGet("{resourceType}/{key:contentKey}")]
    [ProducesResponseType<AccessRights>(StatusCodes.Status200OK)]
    [ProducesContentLocation]
    public async Task<IActionResult> Get([FromRoute] ResourceType resourceType, [FromRoute] string key, AcceptResource acceptResource, CancellationToken cancellationToken = default)
    {
        var accessRights = await _facade.GetAsync(resourceType, key, acceptResource, cancellationToken);
        if (accessRights is null)
            return NotFound();
        // Inherited rights get a Content-Location built from the key in the returned model, plus
        // Cache-Control no-store so that clients keep no stored copy of the response.
        if(accessRights.IsInherited)
        {
            Response.Headers.ContentLocation = Url.Action(nameof(Get), new { accessRights.Key })!;
            Response.Headers.CacheControl = "no-store";
        }
        return Ok(accessRights);
    }

    [HttpPost("{resourceType}/{key:contentKey}")]
    [ProducesResponseType<AccessRights>(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Create([FromRoute] ResourceType resourceType, [FromRoute] string key, [FromBody, ValidateNever] AccessRights accessRights, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        // Because the body is marked ValidateNever, ApiController's automatic model validation
        // does not reject it first; validation is left to the context and the facade.
        var context = new AccessRightsCreateCommandContext
        {
            Key = key,
            ResourceType = resourceType,
            Input = accessRights,
            Prefer = prefer
        };
        await this._facade.CreateAsync(context, cancellationToken);

        // ToActionResult chooses the response from whatever the facade recorded on the context,
        // such as a problem, a not-found or the created result.
        return context.ToActionResult();
    }

    [HttpPatch("{resourceType}/{key:contentKey}")]
    [Consumes("application/merge-patch+json")]
    [ProducesResponseType<AccessRights>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Patch([FromRoute] ResourceType resourceType, [FromRoute] string key, [ValidateNever] JsonPatchModel<AccessRights> patch, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        // Preconditions is set to null, so this context carries no client precondition values into
        // the facade.
        var context = new AccessRightsPatchCommandContext
        {
            Key = key,
            ResourceType = resourceType,
            Patch = patch,
            Preconditions = null,
            Prefer = prefer
        };
        await this._facade.PatchAsync(context, cancellationToken);

        return context.ToActionResult();
    }

    [HttpDelete("{resourceType}/{key:contentKey}")]
    [ProducesResponseType<AccessRights>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete([FromRoute] ResourceType resourceType, [FromRoute] string key, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        var context = new AccessRightsDeleteCommandContext
        {
            Key = key,
            ResourceType = resourceType,
            Preconditions = null,
            Prefer = prefer
        };
        await this._facade.DeleteAsync(context, cancellationToken);
        return context.ToActionResult();
    }
}
