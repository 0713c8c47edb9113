/*
 * Serves the GET list endpoint for content type bindings: paging options are bound from the query
 * string and the facade's page of public bindings is returned with 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;

internal class ContentTypeBindingsController : StandardCrudController<ContentTypeBinding>
{
    private readonly IContentTypeBindingFacade _contentTypeBindingFacade;

    public ContentTypeBindingsController(IContentTypeBindingFacade facade) : base(facade)
    {
        _contentTypeBindingFacade = facade;
    }

    [HttpGet]
    [Produces<Contracts.V1.Page<ContentTypeBinding>>]
    public async Task<IActionResult> ListAsync([FromQuery] ListOptions options, CancellationToken cancellationToken)
    {
        var contentTypeBindings = await _contentTypeBindingFacade.ListAsync(options, cancellationToken);
        return Ok(contentTypeBindings);
    }
}
