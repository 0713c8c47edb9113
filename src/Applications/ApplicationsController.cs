/*
 * Exposes a paged list of applications over HTTP GET. It passes the query's list options to the
 * application facade and returns the resulting page with 200 OK.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Documentation;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Applications;

internal class ApplicationsController : StandardCrudController<Application>
{
    private readonly IApplicationFacade _applicationFacade;

    public ApplicationsController(IApplicationFacade facade) : base(facade)
    {
        _applicationFacade = facade;
    }

    [HttpGet]
    [Produces<Page<Application>>]
    public async Task<IActionResult> List([FromQuery] ListOptions options, CancellationToken cancellationToken)
    {
        // The controller does no paging of its own; the page it returns is exactly what the facade
        // produced for the given options.
        IPagedEnumerable<Application> applications = await _applicationFacade.ListAsync(options, cancellationToken);
        return Ok(applications);
    }
}
