/*
 * Base of the controllers of standard resources: GET {key}, POST, PATCH {key} (merge patch) and
 * DELETE {key}, each handed to the resource's facade. Command actions build a context from the
 * request, let the facade record the outcome on it and answer with the context's result. A patch
 * also runs the facade's extended patch validation.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Models;

[ApiController]
[Route("[controller]")]
[Authorize(Policy = "cms-admin-policy")]
internal abstract class StandardCrudController<T> : ControllerBase
    where T : class
{
    private readonly IStandardCrudFacade<T> _facade;

    protected StandardCrudController(IStandardCrudFacade<T> facade)
    {
        _facade = facade;
    }

    [HttpGet("{key}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get(string key, CancellationToken cancellationToken = default)
    {
        var resource = await _facade.GetAsync(key, cancellationToken);
        return resource is null ? NotFound() : Ok(resource);
    }

    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    public virtual async Task<IActionResult> Create([ValidateNever] T resource, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        var context = new CreateCommandContext<T> { Input = resource, Prefer = prefer };
        await _facade.CreateAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    [HttpPatch("{key}")]
    [Consumes("application/merge-patch+json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public virtual Task<IActionResult> Patch(string key, [ValidateNever] JsonPatchModel<T> patch, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        return PatchAsync(key, patch, preconditions, prefer, null, cancellationToken);
    }

    [HttpDelete("{key}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public virtual async Task<IActionResult> Delete(string key, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        var context = new DeleteCommandContext<T> { Key = key, Preconditions = preconditions, Prefer = prefer };
        await _facade.DeleteAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    /// <summary>
    /// Runs the patch; the properties of <paramref name="items"/> reach the facade as context
    /// items under their own names.
    /// </summary>
    protected async Task<IActionResult> PatchAsync(string key, JsonPatchModel<T> patch, Preconditions preconditions, ResponsePreference prefer, object? items, CancellationToken cancellationToken)
    {
        var context = new PatchCommandContext<T>
        {
            Key = key,
            Patch = patch,
            Preconditions = preconditions,
            Prefer = prefer,
            ExtendedModelValidator = _facade.ExtendedPatchValidation,
        };
        foreach (var property in items?.GetType().GetProperties() ?? [])
        {
            context.Items[property.Name] = property.GetValue(items);
        }
        await _facade.PatchAsync(context, cancellationToken);
        return context.ToActionResult();
    }
}
