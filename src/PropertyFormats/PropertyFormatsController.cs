/*
 * Exposes the property format facade as two read-only HTTP GET endpoints, both behind the
 * cms-admin-policy authorization policy. The list endpoint binds paging options from the query
 * string and returns the facade's page unchanged. The key endpoint forwards the route key and
 * turns a missing format into 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.PropertyFormats;

/// <summary>
/// Provides endpoints for retrieving and listing property formats from the CMS.
/// </summary>
[ApiController]
[Route("[controller]")]
[Authorize(Policy = "cms-admin-policy")]
internal class PropertyFormatsController : ControllerBase
{
    private readonly IPropertyFormatFacade facade;

    /// <summary>
    /// Initializes a new instance of the <see cref="PropertyFormatsController"/> class.
    /// </summary>
    /// <param name="facade">The facade used to interact with property formats.</param>
    public PropertyFormatsController(IPropertyFormatFacade facade)
    {
        this.facade = facade;
    }

    /// <summary>
    /// Retrieves a list of all property formats.
    /// </summary>
    /// <returns>A list of property formats.</returns>
    [HttpGet]
    [Produces<Page<PropertyFormat>>]
    public async Task<IActionResult> ListAsync([FromQuery] ListOptions options)
    {
        // The facade slices the full filtered list itself, so the response is one page shaped by
        // the bound ListOptions.
        var result = await facade.ListAsync(options);

        return Ok(result);
    }

    /// <summary>
    /// Retrieves a property format by its unique key.
    /// </summary>
    /// <param name="key">The unique key of the property format.</param>
    /// <param name="allowDeleted">Indicates whether deleted property formats should be included in the result.</param>
    /// <returns>Returns an <see cref="IActionResult"/> containing the property format if found, or a NotFound result if the property format does not exist.</returns>
    [HttpGet("{key}")]
    [Produces<PropertyFormat>]
    [ResponseChangeTrackingHeaderSupport]
    [PreconditionHeaderSupport]
    public async Task<IActionResult> GetAsync(string key, bool? allowDeleted = null)
    {
        // An omitted allowDeleted value becomes false, so hidden formats are found only on
        // request. Over-long keys come back null from the facade and also end as 404.
        var propertyFormat = await facade.GetAsync(key, allowDeleted.GetValueOrDefault());

        if (propertyFormat is null)
        {
            return NotFound();
        }

        return Ok(propertyFormat);
    }
}
