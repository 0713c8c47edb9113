/*
 * Serves the locale list endpoint on the standard CRUD controller: query-bound list options go to
 * the facade, and the page comes back with 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Locales;

internal class LocalesController : StandardCrudController<Locale>
{
    private ILocalesFacade _facade;

    public LocalesController(ILocalesFacade facade) : base(facade)
    {
        _facade = facade;
    }

    [HttpGet]
    [Produces<Page<Locale>>]
    public async Task<IActionResult> List(
        [FromQuery] ListOptions options,
        CancellationToken cancellationToken)
    {
        var results = await _facade.ListAsync(options, cancellationToken);

        return Ok(results);
    }
}
