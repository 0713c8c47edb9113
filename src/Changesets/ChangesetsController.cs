/*
 * Exposes changesets and the content versions they hold as HTTP endpoints, giving changeset
 * listing to one facade and all item work to another. Item reads and deletes take the changeset
 * key, content key and version from the route. List and GetItem return facade results directly.
 * The item list, create and delete actions wrap their inputs in context objects that the item
 * facade fills, and ToActionResult turns each context into the response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

/// <summary>
/// Provides endpoints to manage content changesets and the content versions they contain.
/// </summary>
[ExperimentalApi("preview3_changesets_enabled")]
internal class ChangesetsController(IChangesetFacade changesetFacade, IChangesetItemFacade changesetItemFacade) : StandardCrudController<Changeset>(changesetFacade)
{
    private IChangesetFacade _changesetFacade = changesetFacade;
    private IChangesetItemFacade _changesetItemFacade = changesetItemFacade;

    /// <summary>
    /// Gets a list of all content changesets.
    /// </summary>
    [HttpGet]
    [Produces<Page<Changeset>>]
    [CommaSeparatedQueryString("Sources")]
    public async Task<IActionResult> List([FromQuery] ListChangesetOptions options)
    {
        var changesets = await _changesetFacade.ListAsync(options);

        return Ok(changesets);
    }
    [HttpGet("{key}/items/{content:contentKey}/versions/{version:contentVersion}")]
    [Produces<ChangesetItem>]
    public async Task<IActionResult> GetItem(
        [FromRoute] string key,
        [FromRoute] string content,
        [FromRoute] string version)
    {
        // A null result from the facade becomes 404; any other item is returned with 200.
        var c = await _changesetItemFacade.GetAsync(key, content, version);
        return c is null ? NotFound() : Ok(c);
    }

    [HttpGet("{key}/items")]
    [Produces<Page<ChangesetItem>>]
    
    public async Task<IActionResult> ListItems (
        [FromRoute] string key, 
        [FromQuery] ListOptions options,
        CancellationToken cancellationToken = default)
    {
        // The changeset key and paging options travel together; the facade writes the page or an
        // error outcome onto this context.
        var context = new ChangesetItemListQueryContext { Key = key, Options = options };
        await _changesetItemFacade.ListAsync(context, cancellationToken);
        return context.ToActionResult();
        
    }


    [HttpPost("{key}/items")]
    [ProducesResponseType<ChangesetItem>(StatusCodes.Status201Created)]
    public async Task<IActionResult> CreateItem(
        [FromRoute] string key, 
        [ValidateNever] ChangesetItem item, 
        ResponsePreference prefer,
        CancellationToken cancellationToken = default)
    {
        // Prefer travels with the input so the response can follow the client's representation
        // preference.
        var context = new ChangesetItemCreateCommandContext { Key = key, Input = item, Prefer = prefer };
        await _changesetItemFacade.CreateAsync(context, cancellationToken);
        return context.ToActionResult();
        
    }


    [HttpDelete("{key}/items/{content:contentKey}/versions/{version:contentVersion}")]
    [ProducesResponseType<ChangesetItem>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<IActionResult> DeleteItem(
        [FromRoute] string key,
        [FromRoute] string content,
        [FromRoute] string version,
        ResponsePreference prefer,
        CancellationToken cancellationToken)
    {
        // Here the route key is passed as Changeset rather than Key; Prefer chooses between the
        // declared 200 response carrying the removed item and the empty 204 response.
        var context = new ChangesetItemDeleteCommandContext
        {
            Changeset = key, 
            Content = content, 
            Version = version, 
            Prefer = prefer 
        };
        await _changesetItemFacade.DeleteAsync(context, cancellationToken);
        return context.ToActionResult();
    }
    
}
