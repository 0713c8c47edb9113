/*
 * Exposes content type definitions over HTTP on top of the shared CRUD controller. It lists types
 * through the facade and accepts merge-patch updates that carry a data-loss flag from a request
 * header. The inherited patch action is hidden and routed to the header-aware overload with the
 * flag turned off.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes
{
    internal class ContentTypesController : StandardCrudController<ContentType>
    {
        /// <summary>
        /// Same facade instance that is handed to the base controller; it is kept here for the list
        /// call.
        /// </summary>
        private readonly IContentTypeFacade _facade;

        public ContentTypesController(IContentTypeFacade facade) : base(facade)
        {
            _facade = facade;
        }

        /// <summary>
        /// Lists all available content type definitions.
        /// </summary>
        /// <param name="options">Listing content types options</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Paged list of content type definitions</returns>
        [HttpGet]
        [Produces<Page<ContentType>>]
        [CommaSeparatedQueryString(nameof(ListContentTypeOptions.Sources))]
        public async Task<IActionResult> List([FromQuery] ListContentTypeOptions options, CancellationToken cancellationToken)
        {
            // Options are bound from the query string, with Sources accepted as a comma-separated
            // value. The facade's page is returned unchanged with status 200.
            var contentTypes = await _facade.ListAsync(options, cancellationToken);
            return Ok(contentTypes);
        }

        /// <summary>
        /// Updates a content type definition by modifying the supplied JSON object.
        /// </summary>
        /// <param name="key">The content type key</param>
        /// <param name="patch">Patch document</param>
        /// <param name="ignoreDataLossWarnings">Ignore potential data loss issues caused by the operation? If true, this will avoid breaking changes to cause a major semantic version increment (e.g. narrow the data type of a property).</param>
        /// <param name="preconditions">Preconditions to optimistic concurrency</param>
        /// <param name="prefer">Client preferences including whether response should include the resulting object</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The updated content type</returns>
        [HttpPatch("{key}")]
        [Consumes("application/merge-patch+json")]
        [ProducesResponseType<ContentType>(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> Patch(string key, [ValidateNever] JsonPatchModel<ContentType> patch, [FromHeader(Name = "cms-ignore-data-loss-warnings")] bool ignoreDataLossWarnings, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken)
        {
            // The flag travels to the base PatchAsync as an anonymous object alongside the key,
            // patch, preconditions and response preference. ValidateNever keeps the patch body out
            // of model validation.
            return await PatchAsync(key, patch, preconditions, prefer, new { ignoreDataLossWarnings }, cancellationToken);
        }

        /// <summary>
        /// NonAction keeps MVC from exposing the base signature as a second patch endpoint. Any
        /// call to it runs the header-aware action with data-loss warnings not ignored.
        /// </summary>
        [NonAction]
        public override Task<IActionResult> Patch(string key, [ValidateNever] JsonPatchModel<ContentType> patch, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken)
        {
            return Patch(key, patch, false, preconditions, prefer, cancellationToken);
        }
    }
}
