/*
 * Serves a GET endpoint that binds paging options from the query string, asks the display template
 * facade for that page and returns it with a 200 response.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.DisplayTemplates;

internal class DisplayTemplatesController : StandardCrudController<DisplayTemplate>
{
    private readonly IDisplayTemplateFacade _facade;

    public DisplayTemplatesController(IDisplayTemplateFacade facade) : base(facade)
    {
        _facade = facade;
    }

    [HttpGet, Produces<Page<DisplayTemplate>>]
    public async Task<IActionResult> List(
        [FromQuery] ListOptions options,
        CancellationToken cancellationToken)
    {
        var result = await _facade.ListAsync(options, cancellationToken);
        return Ok(result);
    }
}
