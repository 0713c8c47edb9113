/*
 * Serves approval definitions at ApprovalDefinitions/{resourceType}/{key} through GET, POST, PATCH
 * and DELETE, and only to authenticated callers. Each action is a thin adapter: it copies route
 * values, the body and the bound request models (AcceptResource, Preconditions,
 * ResponsePreference) into a context object and delegates to IApprovalDefinitionsFacade. Write
 * actions ignore any return value. The facade records the outcome on the command context, and
 * ToActionResult turns that context into the HTTP response, so status codes and bodies for writes
 * are decided there. GET is the only action that builds its response in this class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions
{
    /// <summary>
    /// ApiController infers binding sources and returns an automatic 400 for invalid model state.
    /// "[controller]" resolves to "ApprovalDefinitions". Authorize rejects unauthenticated callers
    /// before any action runs. The per-content Administer check is made in
    /// ApprovalDefinitionMapper.MapToInternal(key, resourceType), not here.
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    [Authorize]
    [ExperimentalApi("api_v1_approval_definitions_enabled")]
    internal class ApprovalDefinitionsController : ControllerBase
    {
        /// <summary>
        /// The only dependency; every action goes through it, and nothing else in the controller
        /// holds state between requests.
        /// </summary>
        private IApprovalDefinitionsFacade _approvalService;

        public ApprovalDefinitionsController(IApprovalDefinitionsFacade facade)
        {
            _approvalService = facade;
        }

        /// <summary>
        /// Get approval definition for a content item
        /// </summary>
        /// <param name="resourceType">The type of resource, for example "content"</param>
        /// <param name="key">The key for the resource, for example the content guid</param>
        /// <param name="acceptResource">Provides content hints such as preferred locale and other information relevant for content negotiation.</param>
        /// <param name="cancellationToken">A cancellation token that can interrupt execution of the controller action.</param>
        /// <response code="200">success with the requested representation</response>
        /// <responseheaders>
        /// <response header="Change-Tracking-Id">A quoted value that represents the "state" of the version. The state can be used by the caller to verify if the value has been changed since the last visit</response>
        /// <response header="Transaction-Id">The transaction identifier related to the current update process, used for auditing.</response>
        /// <response header="Customer-Transaction-Id">User provided correlation header that will be preserved in the response.</response>
        /// </responseheaders>
        /// <response code="400">invalid request, check message for details</response>
        /// <response code="401">authentication is required but the user is not authenticated. Reauthenticate then retry.</response>
        /// <response code="403">access not granted to the requested resource</response>
        /// <response code="404">request resource does not exist</response>
        /// <response code="501">server does not support the functionality needed to fulfill the request.</response>
        [HttpGet("{resourceType}/{key:contentKey}")]
        [ProducesResponseType<ApprovalDefinition>(StatusCodes.Status200OK)]
        [ResponseChangeTrackingHeaderSupport]
        [PreconditionHeaderSupport]
        [ProducesContentLocation]
        public async Task<IActionResult> Get([FromRoute] ResourceType resourceType, [FromRoute] string key, AcceptResource acceptResource, CancellationToken cancellationToken = default)
        {
            // A null result is the facade's signal that nothing exists for this resource and key.
            var response = await _approvalService.GetAsync(resourceType, key, acceptResource, cancellationToken);

            // Returns an empty 404, not a problem body.
            if (response == null)
                return NotFound();

            // IsInherited marks a definition not attached directly to the requested key. Such
            // responses get a Content-Location header and Cache-Control: no-store, so no cache
            // stores the inherited copy under the requested URL.
            if (response.IsInherited)
            {
                // Url.Action builds the Get URL from response.Key and takes resourceType as an
                // ambient value from the current request; route value names match
                // case-insensitively, so Key fills the key segment.
                Response.Headers.ContentLocation = Url.Action(nameof(Get), new { response.Key });
                Response.Headers.CacheControl = "no-store";
            }

            // Only the body and the two headers above are set here; the attributes on the action
            // declare the other headers.
            return Ok(response);
        }

        /// <summary>
        /// Creates an approval description for a content item
        /// </summary>
        /// <param name="resourceType">The type of resource, for example "content"</param>
        /// <param name="key">The key for the resource, for example the content guid</param>
        /// <param name="approvalDefinition">The approval defintion that should be attached.</param>
        /// <param name="prefer">Provides control over what will be returned in the reposponse, minimal or full.</param>
        /// <param name="cancellationToken">A cancellation token that can interrupt execution of the controller action.</param>
        /// <response code="200">representation of the created version. The location of the resource is provided in the Location response header.</response>
        /// <response code="204">No content. A successfull operation</response>
        /// <responseheaders>
        /// <response header="Location">The location of the newly created resource</response>
        /// <response header="Change-Tracking-Id">A quoted value that represents the "state" of the version. The state can be used by the caller to verify if the value has been changed since the last visit</response>
        /// <response header="Transaction-Id">The transaction identifier related to the current update process, used for auditing.</response>
        /// <response header="Customer-Transaction-Id">User provided correlation header that will be preserved in the response.</response>
        /// </responseheaders>
        /// <response code="400">invalid request, check message for details</response>
        /// <response code="401">authentication is required but the user is not authenticated. Reauthenticate then retry.</response>
        /// <response code="403">access not granted to the requested resource</response>
        /// <response code="404">request resource does not exist</response>
        /// <response code="409">request cannot be executed due to a conflict with the current state</response>
        /// <response code="501">server does not support the functionality needed to fulfill the request.</response>
        [HttpPost("{resourceType}/{key:contentKey}")]
        [ProducesResponseType<ApprovalDefinition>(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        [ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> Create([FromRoute] ResourceType resourceType, [FromRoute] string key, [FromBody][ValidateNever] ApprovalDefinition approvalDefinition, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // ValidateNever exempts the body's contents from model validation, so ApiController's
            // automatic 400 does not fire for them. Rules such as unique reviewers and existing
            // locales are checked after binding, behind the facade. Prefer travels on the context
            // so the result can be minimal or full.
            var context = new ApprovalDefinitionsCreateCommandContext { Key = key, ResourceType = resourceType, Input = approvalDefinition, Prefer = prefer };
            // The awaited call returns nothing useful; success, errors and the created resource
            // are all left on context.
            await _approvalService.CreateAsync(context, cancellationToken);
            // Turns whatever the facade stored on context into the status code, headers and body.
            return context.ToActionResult();
        }

        /// <summary>
        /// Update an approval definition for a content item
        /// </summary>
        /// <param name="resourceType">The type of resource, for example "content"</param>
        /// <param name="key">The key for the resource, for example the content guid</param>
        /// <param name="patch">A description of the the changes that should be applied.</param>
        /// <param name="preconditions">Conditions to check before performing operation, for example If-Match</param>
        /// <param name="prefer">Provides control over what will be returned in the reposponse, minimal or full.</param>
        /// <param name="cancellationToken">A cancellation token that can interrupt execution of the controller action.</param>
        /// <response code="200">patch resulted in a new representation returned using the requested Accept type</response>
        /// <response code="204">No content. A successfull operation</response>
        /// <responseheaders>
        /// <response header="Change-Tracking-Id">A quoted value that represents the "state" of the version. The state can be used by the caller to verify if the value has been changed since the last visit</response>
        /// <response header="Transaction-Id">The transaction identifier related to the current update process, used for auditing.</response>
        /// <response header="Customer-Transaction-Id">User provided correlation header that will be preserved in the response.</response>
        /// </responseheaders>
        /// <response code="400">invalid request, check message for details</response>
        /// <response code="401">authentication is required but the user is not authenticated. Reauthenticate then retry.</response>
        /// <response code="403">access not granted to the requested resource</response>
        /// <response code="404">request resource does not exist</response>
        /// <response code="409">request cannot be executed due to a conflict with the current state</response>
        /// <response code="412">request could not be processed because of conflict in the request.</response>
        /// <response code="501">server does not support the functionality needed to fulfill the request.</response>
        [HttpPatch("{resourceType}/{key:contentKey}")]
        [Consumes("application/merge-patch+json")]
        [ProducesResponseType<ApprovalDefinition>(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> Patch([FromRoute] ResourceType resourceType, [FromRoute] string key, [ValidateNever] JsonPatchModel<ApprovalDefinition> patch, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Consumes restricts this action to application/merge-patch+json, so MVC answers other
            // content types with 415. Preconditions carries conditions such as If-Match through to
            // the facade, and the response is then built from the context as in Create.
            var context = new ApprovalDefinitionsPatchCommandContext { Key = key, ResourceType = resourceType, Patch = patch, Preconditions = preconditions, Prefer = prefer };
            await _approvalService.PatchAsync(context, cancellationToken);
            return context.ToActionResult();
        }

        /// <summary>
        /// Delete content approval state for the content
        /// </summary>
        /// <param name="resourceType">The type of resource, for example "content"</param>
        /// <param name="key">The key for the resource, for example the content guid</param>
        /// <param name="preconditions">Conditions to check before performing operation, for example If-Match</param>
        /// <param name="prefer">Provides control over what will be returned in the reposponse, minimal or full.</param>
        /// <param name="cancellationToken">A cancellation token that can interrupt execution of the controller action.</param>
        /// <response code="200">success with the requested representation</response>
        /// <response code="204">No content. A successfull operation</response>
        /// <responseheaders>
        /// <response header="Change-Tracking-Id">A quoted value that represents the "state" of the version. The state can be used by the caller to verify if the value has been changed since the last visit</response>
        /// <response header="Transaction-Id">The transaction identifier related to the current update process, used for auditing.</response>
        /// <response header="Customer-Transaction-Id">User provided correlation header that will be preserved in the response.</response>
        /// </responseheaders>
        /// <response code="400">invalid request, check message for details</response>
        /// <response code="401">authentication is required but the user is not authenticated. Reauthenticate then retry.</response>
        /// <response code="403">access not granted to the requested resource</response>
        /// <response code="404">request resource does not exist</response>
        /// <response code="409">request cannot be executed due to a conflict with the current state</response>
        /// <response code="412">request could not be processed because of conflict in the request.</response>
        /// <response code="501">server does not support the functionality needed to fulfill the request.</response>
        [HttpDelete("{resourceType}/{key:contentKey}")]
        [ProducesResponseType<ApprovalDefinition>(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        [ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> Delete([FromRoute] ResourceType resourceType, [FromRoute] string key, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Delete takes no body; key, resource type, preconditions and preference are all the
            // facade gets, and the result again comes from the context.
            var context = new ApprovalDefinitionsDeleteCommandContext { Key = key, ResourceType = resourceType, Preconditions = preconditions, Prefer = prefer };
            await _approvalService.DeleteAsync(context, cancellationToken);
            return context.ToActionResult();
        }
    }
}
