/*
 * Exposes blueprints over HTTP through the standard CRUD controller base, with a listing that
 * hands query-string options to the blueprint facade and returns its page.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Changesets;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Content.ContentTypes;

namespace Dalnonix.Cms.Service.V1.Content.Blueprints;

internal class BlueprintsController : StandardCrudController<Blueprint>
{
    private IBlueprintFacade _blueprintFacade;

    public BlueprintsController(IBlueprintFacade facade) : base(facade)
    {
        _blueprintFacade = facade;
    }

    /// <summary>
    /// Gets the representations of blueprints.
    /// </summary>
    /// <param name="options">The options to use for the listing.</param>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
    /// <returns>The representations of blueprints.</returns>
    [HttpGet]
    [Produces<Page<Blueprint>>]
    public async Task<IActionResult> List([FromQuery] ListOptions options, CancellationToken cancellationToken)
    {
        // Paging options bind from the query string; the facade's page is returned unchanged in a
        // 200 OK response.
        var result = await _blueprintFacade.ListAsync(options, cancellationToken);

        return Ok(result);
    }
}
