/*
 * Controller action for listing property groups. It passes options bound from the query string,
 * including Sources, to the facade's ListAsync and returns the page with 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.PropertyGroups;

internal class PropertyGroupsController : StandardCrudController<PropertyGroup>
{
    private IPropertyGroupFacade _standardCrudFacade;

    public PropertyGroupsController(IPropertyGroupFacade facade) : base(facade)
    {
        _standardCrudFacade = facade;
    }

    [HttpGet]
    [Produces<Page<PropertyGroup>>]
    [ModelBinding.CommaSeparatedQueryString(nameof(ListPropertyGroupOptions.Sources))]
    public async Task<IActionResult> List([FromQuery] ListPropertyGroupOptions options, CancellationToken cancellationToken)
    {
        var result = await _standardCrudFacade.ListAsync(options, cancellationToken);
        return Ok(result);
    }
}
