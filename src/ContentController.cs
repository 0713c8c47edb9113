/*
 * Maps HTTP requests on content nodes and their versions to calls on an injected content facade.
 * Most actions copy route, query, header and body values into a command or query context object,
 * await the matching facade method with that context, and then build the HTTP result from that
 * same context. The facade therefore takes its input from that object, and the result is built
 * from it only after the facade call has finished. The two single-item reads, GetNode and
 * GetVersion, take a plain return value instead and map null to 404. Apart from the facade
 * reference given at construction, nothing is kept between requests.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Models;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// [ApiController] makes MVC answer 400 by itself when model state is invalid before an action
    /// runs, so the bodies marked ValidateNever are the ones kept out of that automatic check. The
    /// [controller] token resolves to Content, so every route below is prefixed with that segment;
    /// for example, Create is reached by a POST to /Content.
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    internal class ContentController : ControllerBase
    {
        /// <summary>
        /// Gets the facade through constructor injection. Every action hands its work to it, so no
        /// content rule is decided in this class.
        /// </summary>
        public ContentController(IContentFacade facade)
        {
            _facade = facade;
        }
        /// <summary>
        /// Written only by the constructor and read by every action, so all requests served by one
        /// controller instance go through the same facade.
        /// </summary>
        private IContentFacade _facade;

        #region Content operations
        /// <summary>
        /// Create a Content node (INE: and other types under Information Nodes)
        /// </summary>
        /// <param name="content">Create content input model</param>
        /// <param name="skipValidation">Skip model validation</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="201">Content was successfully created</response>
        /// <response code="202">Content was successfully created but cannot be validated</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content type or container could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="500">Server Error</response>
        [HttpPost]
        [ProducesResponseType(typeof(NewContentNode), StatusCodes.Status201Created)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> Create([FromBody, ValidateNever] NewContent content, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // ValidateNever on the body means an invalid NewContent still reaches this line, and
            // the SkipValidation value is passed on in the context rather than acted on here.
            // MediaStream and MediaName are left unset here; CreateMedia fills them on the same
            // context type before calling the same facade method.
            ContentCreateCommandContext context = new()
            {
                Input = content,
                SkipValidation = skipValidation,
                Prefer = prefer,
            };
            // The result is read from the context after this call, so the await must finish first.
            // An exception thrown by the facade propagates out of the action; this method does not
            // catch it or turn it into a result.
            await _facade.CreateAsync(context, cancellationToken);
            // This method does not pick the status code, whether 201, 202 or an error. It is
            // produced from the context, which now holds the request settings, including Prefer,
            // together with whatever the facade call left on it.
            return context.ToActionResult();
        }


        /// <summary>
        /// Retrieve a content node
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="acceptResource">List of accepted resource types</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Content node item or NotFoundResult if item does not exists</returns>
        /// <response code="200">Content node was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content node not found</response>
        [HttpGet("{key:contentKey}")]
        [Produces<ContentNode>]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.PreconditionHeaderSupport]
        public async Task<IActionResult> GetNode(string key, AcceptResource acceptResource = AcceptResource.None, CancellationToken cancellationToken = default)
        {
            // Unlike most actions, the lookup returns the node directly instead of going through a
            // context object. acceptResource is None when no value is bound from the request.
            var item = await _facade.GetNodeAsync(key, acceptResource, cancellationToken);
            // A null result is the only not-found signal checked here. NotFound() gives a
            // NotFoundResult, which the ApiController client-error mapping can wrap in a
            // problem-details body.
            if (item is null) return NotFound();
            // Any non-null node is sent with status 200 and the node serialised as the body.
            return Ok(item);
        }


        /// <summary>
        /// List content parents
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="options">list options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of content nodes</returns>
        /// <response code="200">Content parent node(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        [HttpGet("{key:contentKey}/path")]
        [Produces<Page<ContentNode>>]
        public async Task<IActionResult> GetPath([FromRoute] string key, [FromQuery] ListOptions options, CancellationToken cancellationToken)
        {
            // The key and the query-bound ListOptions are the only inputs. ContentTypes is left
            // unset, so the parent-path listing receives no type filter.
            ContentListQueryContext context = new() { Key = key, Options = options };
            // ContentListQueryContext serves the path, items and assets listings alike. Which
            // listing runs depends only on which facade method is called, not on a flag in the
            // context.
            await _facade.ListPathAsync(context, cancellationToken);
            // The page sent back is built from the context after the path query has completed.
            return context.ToActionResult();
        }

        /// <summary>
        /// List children of content
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="contentTypes">List of content type base names to query</param>
        /// <param name="options">List options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of content nodes</returns>
        /// <response code="200">Content node(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content type not found</response>
        [HttpGet("{key:contentKey}/items")]
        [Produces<Page<ContentNode>>]
        [CommaSeparatedQueryString(nameof(contentTypes))]
        public async Task<IActionResult> ListItems([FromRoute] string key, [FromQuery] IEnumerable<string> contentTypes, [FromQuery] ListOptions options, CancellationToken cancellationToken)
        {
            // contentTypes is copied into a List once, so the context holds a concrete collection
            // instead of the binder's enumerable. Repeated query keys each add an entry; for
            // example, ?contentTypes=a&contentTypes=b gives a list of two. Because the attribute
            // uses nameof(contentTypes), renaming the parameter keeps the attribute tied to it.
            ContentListQueryContext context = new()
            {
                Key = key,
                ContentTypes = contentTypes.ToList(),
                Options = options
            };
            // The same context shape as the path and assets listings, sent to the items query. The
            // key selects the parent whose children are listed.
            await _facade.ListItemsAsync(context, cancellationToken);
            // The paged result, or an error such as an unknown content type, is produced from the
            // context after the query.
            return context.ToActionResult();
        }

        /// <summary>
        /// List all asserts (Include Media and Experience types), or list assets of content containers
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="contentTypes">List of content type base names to query</param>
        /// <param name="options">List options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Paging of content nodes</returns>
        /// <response code="200">Content node(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        [HttpGet("{key:contentKey}/assets")]
        [Produces<Page<ContentNode>>]
        [CommaSeparatedQueryString(nameof(contentTypes))]
        public async Task<IActionResult> ListAssets([FromRoute] string key, [FromQuery] IEnumerable<string> contentTypes, [FromQuery] ListOptions options, CancellationToken cancellationToken)
        {
            // Built in exactly the same way as in ListItems; the two actions differ only in the
            // facade method they call. contentTypes is copied into a List so the context does not
            // keep the lazily bound sequence.
            ContentListQueryContext context = new()
            {
                Key = key,
                ContentTypes = contentTypes.ToList(),
                Options = options
            };
            // The assets query receives the key, the type filter and the paging options; this
            // controller decides nothing about which asset kinds are included.
            await _facade.ListAssetsAsync(context, cancellationToken);
            // The response is taken from the context once the assets query has returned.
            return context.ToActionResult();
        }

        /// <summary>
        /// Copy a content node
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="acceptResource">Set preferred content resource</param>
        /// <param name="options">Copy to parameters</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="201">Content node was successfully copy</response>
        /// <response code="202">Content node was successfully copy but destination cannot be validated</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content node or container could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="415">Not allowed in container</response>
        /// <response code="428">Pre-conditions required (expection: Content version)</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}:copy")]
        [ProducesResponseType(typeof(ContentNode), StatusCodes.Status201Created)]
        public async Task<IActionResult> Copy(string key, ResponsePreference prefer,  AcceptResource acceptResource = AcceptResource.None, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] CopyContentOptions? options = null, CancellationToken cancellationToken = default)
        {
            // EmptyBodyBehavior.Allow lets the request come with no body, which leaves options
            // null. CopyContentOptions.Default is then substituted, so the facade never receives a
            // null Options from this action. acceptResource and Prefer are passed on unchanged.
            ContentCopyCommandContext context = new()
            {
                Key = key,
                AcceptResource = acceptResource,
                Options = options ?? CopyContentOptions.Default,
                Prefer = prefer
            };
            // The copy runs entirely in the facade; the controller neither checks the source key
            // nor the target container.
            await _facade.CopyAsync(context, cancellationToken);
            // The created copy, a 202, or any error status is produced from the context after the
            // copy call.
            return context.ToActionResult();
        }

        /// <summary>
        /// Patch a content node
        /// </summary>
        /// <description>https://www.rfc-editor.org/rfc/rfc7396</description>
        /// <param name="key">Content key identifier</param>
        /// <param name="patch">JSON merge patch model</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Content node was successfully updated (returns content node)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content node or content type could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPatch("{key:contentKey}")]
        [Consumes("application/merge-patch+json")]
        [ProducesResponseType(typeof(ContentNode), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> PatchNode(string key, [ValidateNever] JsonPatchModel<ContentNode> patch, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken)
        {
            // The Consumes attribute restricts this action to application/merge-patch+json bodies;
            // with any other Content-Type MVC answers 415 before this code runs. The patch model
            // is kept out of MVC validation, and the key, patch, preconditions and Prefer are all
            // passed to the facade unchanged.
            ContentPatchCommandContext context = new()
            {
                Key = key,
                Patch = patch,
                Preconditions = preconditions,
                Prefer = prefer
            };
            // Precondition handling, including a 428 when one is required, is left to the facade
            // working from the Preconditions value in the context; nothing is checked here.
            await _facade.PatchNodeAsync(context, cancellationToken);
            // The choice between 200 with the node and 204 is not made in this method; it comes
            // from the context after the patch.
            return context.ToActionResult();
        }

        /// <summary>
        /// Delete a content node
        /// </summary>
        /// <param name="key">Content key identifier to be deleted</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="permanent">Permanently delete content</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Returns no content or content node dependent on prefer header</returns>
        /// <response code="200">Content node is successfully marked as delete (returns content node)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content node could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpDelete("{key:contentKey}")]
        [ProducesResponseType(typeof(ContentNode), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> Delete(string key, Preconditions preconditions, ResponsePreference prefer, [FromHeader(Name = "cms-permanent-delete")] bool? permanent = null, CancellationToken cancellationToken = default)
        {
            // Maps the nullable header to a plain bool. Header value true gives Permanent true; a
            // missing header gives false, so a delete is non-permanent unless the client asks
            // otherwise.
            ContentDeleteCommandContext context = new()
            {
                Key = key,
                Permanent = permanent ?? false, // Header annotations cannot feed into default method agument values
                Preconditions = preconditions,
                Prefer = prefer
            };
            // The facade receives whether the delete is permanent along with the preconditions and
            // Prefer, and carries out the delete.
            await _facade.DeleteAsync(context, cancellationToken);
            // The deleted node or an empty 204 response is produced from the context, depending on
            // what it now holds.
            return context.ToActionResult();
        }

        /// <summary>
        /// Restore a deleted content node
        /// </summary>
        /// <param name="key">Content key identifier to be restored on</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Item not found or OkObjectResult</returns>
        /// <response code="200">Content node is successfully marked as delete (returns content node)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content node could not be found</response>
        /// <response code="409">Node is not deleted</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}:undelete")]
        [ProducesResponseType(typeof(ContentNode), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Undelete(string key, ResponsePreference prefer, CancellationToken cancellationToken)
        {
            // Only the key and Prefer are captured. A restore takes no preconditions and no body
            // from the request.
            ContentUndeleteCommandContext context = new()
            {
                Key = key,
                Prefer = prefer
            };
            // The restore runs in the facade; the documented 409 for a node that is not deleted is
            // not checked in this controller.
            await _facade.UndeleteAsync(context, cancellationToken);
            // The ProducesContentLocation attribute on this action applies to the result produced
            // here from the context.
            return context.ToActionResult();
        }

        #endregion

        #region Version restricted operations

        /// <summary>
        /// Create Media asset type
        /// </summary>
        /// <param name="upload">Content model and attached uploaded media source</param>
        /// <param name="skipValidation">Skip model validation</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="201">Media was successfully created</response>
        /// <response code="202">Media was successfully created but cannot be validated</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Media type or container could not be found</response>
        /// <response code="409">Conflict in storing media</response>
        /// <response code="413">Media is too large</response>
        /// <response code="500">Server Error</response>
        [HttpPost]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status201Created)]
        [MediaSizeLimit]
        public async Task<IActionResult> CreateMedia([ValidateNever] MultipartMediaUpload<NewContent> upload, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Uses the same command context type and facade method as Create, adding the uploaded
            // stream and its name so the facade receives the media together with the content
            // model. Both actions share the POST route, and the multipart/form-data Consumes
            // constraint sends form uploads to this action and other bodies to Create.
            ContentCreateCommandContext context = new()
            {
                Input = upload.Content,
                MediaStream = upload.MediaStream,
                MediaName = upload.MediaName,
                SkipValidation = skipValidation,
                Prefer = prefer,
            };
            // The controller neither reads nor disposes MediaStream; it only passes the bound
            // stream on in the context.
            await _facade.CreateAsync(context, cancellationToken);
            // As with Create, the 201 or 202 outcome is not chosen in this method but taken from
            // the context.
            return context.ToActionResult();
        }

        /// <summary>
        /// Create content version
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="upload">Media version and attached media source</param>
        /// <param name="skipValidation">Skip model validation</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="201">Media version was successfully created</response>
        /// <response code="202">Media version was successfully created but cannot be validated</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="409">Conflict in storing media</response>
        /// <response code="413">Media is too large</response>
        /// <response code="404">Content could not be found</response>
        /// <response code="404">Content type or container could not be found</response>
        /// <response code="409">Conflict in storing media</response>
        /// <response code="413">Media is too large</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions")]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status201Created)]
        [MediaSizeLimit]
        public async Task<IActionResult> CreateMediaVersion([FromRoute] string key, [ValidateNever] MultipartMediaUpload<ContentVersion> upload, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Has the same shape as CreateVersion, plus the media stream and name from the
            // multipart upload. Both actions are POSTs to the versions path of a key, and the
            // multipart Consumes constraint sends form uploads to this one.
            ContentVersionCreateCommandContext context = new()
            {
                Key = key,
                Input = upload.Content,
                SkipValidation = skipValidation,
                Prefer = prefer,
                MediaStream = upload.MediaStream,
                MediaName = upload.MediaName
            };
            // Both version-creating actions end in CreateVersionAsync. The facade sees MediaStream
            // set only when the request came through this multipart action.
            await _facade.CreateVersionAsync(context, cancellationToken);
            // The new version, or a 202 when it was created but could not be validated, is
            // produced from the context after the call.
            return context.ToActionResult();
        }

        /// <summary>
        /// Download a content version media asset, MediaData dependent on content model type
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Content item media asset</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content not found</response>
        [HttpGet("{key:contentKey}/versions/{version:contentVersion}/media")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<IActionResult> GetMedia([FromRoute] string key, [FromRoute] string version, CancellationToken cancellationToken = default)
        {
            // Version is the raw route string accepted by the contentVersion constraint. The
            // controller does not parse it or check that it belongs to the key.
            MediaDownloadContext context = new()
            {
                Key = key,
                Version = version,
            };
            // Unlike GetNode, no null check happens here; a missing item is reported only through
            // whatever the context produces afterwards.
            await _facade.GetMediaAsync(context, cancellationToken);
            // The media response for the download is built from the context after the facade call.
            return context.ToActionResult();
        }

        /// <summary>
        /// Get image previews 
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">version to for Image Asset</param>
        /// <param name="options">list options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Paged list of image asset previews</returns>
        /// <response code="200">Resource was successfully created</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content could not be found</response>
        /// <response code="500">Server Error</response>
        [HttpGet("{key:contentKey}/versions/{version:contentVersion}/previews")]
        [ProducesResponseType(typeof(Page<Preview>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetPreviews([FromRoute] string key, [FromRoute] string version, [FromQuery] ListOptions options, CancellationToken cancellationToken = default)
        {
            // Paging options come from the query string, and key and version come from the route;
            // together they pick the image version whose previews are listed.
            ContentPreviewQueryContext context = new()
            {
                Options = options,
                Key = key,
                Version = version
            };
            // Previews are produced by the facade; the controller has no knowledge of image
            // formats or sizes.
            await _facade.GetPreviewsAsync(context, cancellationToken);
            // The paged preview list or an error is produced from the context once the preview
            // query ends.
            return context.ToActionResult();
        }


        /// <summary>
        /// List content version(s)
        /// </summary>
        /// <param name="locales">Select versions on specific locales</param>
        /// <param name="statuses">Select versions on specific status</param>
        /// <param name="options">List options</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content item request or NotFoundObjectResult</returns>
        /// <response code="200">Content version(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content not found</response>
        [HttpGet("versions")]
        [ProducesResponseType(typeof(Page<ContentVersion>), StatusCodes.Status200OK)]
        [CommaSeparatedQueryString(nameof(locales), nameof(statuses))]
        public async Task<IActionResult> ListAllVersions([FromQuery] IEnumerable<string> locales, [FromQuery] IEnumerable<VersionStatus> statuses, [FromQuery] ListOptions options, CancellationToken cancellationToken = default)
        {
            // Leaving Key unset is the only difference from ListVersions; both call
            // ListVersionsAsync, so for this cross-content listing the facade sees no key. Each
            // filter is bound from repeated query keys, for example ?statuses=Draft&statuses=Ready
            // gives two statuses, and is copied into a List.
            ContentVersionListQueryContext context = new()
            {
                Options = options,
                Locales = locales.ToList(),
                Statuses = statuses.ToList()
            };
            // The same facade method as the keyed and locale listings; the fields set in the
            // context are all that tell them apart.
            await _facade.ListVersionsAsync(context, cancellationToken);
            // The page of versions is taken from the context after the query.
            return context.ToActionResult();
        }

        /// <summary>
        /// List content version(s)
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="locales">Select versions on specific locales</param>
        /// <param name="statuses">Select versions on specific status</param>
        /// <param name="options">List options</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content item request or NotFoundObjectResult</returns>
        /// <response code="200">Content version(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content not found</response>
        [HttpGet("{key:contentKey}/versions")]
        [ProducesResponseType(typeof(Page<ContentVersion>), StatusCodes.Status200OK)]
        [CommaSeparatedQueryString(nameof(locales), nameof(statuses))]
        public async Task<IActionResult> ListVersions([FromRoute] string key, [FromQuery] IEnumerable<string> locales, [FromQuery] IEnumerable<VersionStatus> statuses, [FromQuery] ListOptions options, CancellationToken cancellationToken = default)
        {
            // Same as ListAllVersions but with the route key set, which narrows the listing to
            // that content item. Locales and Statuses are materialised into lists before they are
            // stored.
            ContentVersionListQueryContext context = new()
            {
                Key = key,
                Options = options,
                Locales = locales.ToList(),
                Statuses = statuses.ToList()
            };
            // Filtering by locale and status is done in the facade; the controller only passes the
            // collections on.
            await _facade.ListVersionsAsync(context, cancellationToken);
            // A 404 for an unknown key, or the page of versions, comes from the context after the
            // call.
            return context.ToActionResult();
        }

        /// <summary>
        /// List content locales version(s)
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="locale">Content properties locale. When Locale is specified only content with versions that match locale is returned.</param>
        /// <param name="options">List options</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content item request or NotFoundObjectResult</returns>
        /// <response code="200">Content version(s) was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or locale not found</response>
        [HttpGet("{key:contentKey}/locales/{locale:locale}")]
        [ProducesResponseType(typeof(Page<ContentVersion>), StatusCodes.Status200OK)]
        public async Task<IActionResult> ListLocaleVersions([FromRoute] string key, [FromRoute] string? locale, [FromQuery] ListOptions options, CancellationToken cancellationToken = default)
        {
            // Sets the single Locale field rather than the Locales list used by the other two
            // version listings, and leaves Statuses unset. All three share ListVersionsAsync, so
            // which fields are set is all that separates them.
            ContentVersionListQueryContext context = new()
            {
                Key = key,
                Locale = locale,
                Options = options
            };
            // The locale value is the route string accepted by the locale constraint; matching it
            // against the stored versions happens in the facade.
            await _facade.ListVersionsAsync(context, cancellationToken);
            // The versions for that locale are returned from the context after the query.
            return context.ToActionResult();
        }

        /// <summary>
        /// Get content version
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content version or NotFoundObjectResult</returns>
        /// <response code="200">Content version was successfully retrieve</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content version not found</response>
        [HttpGet("{key:contentKey}/versions/{version:contentVersion}")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.PreconditionHeaderSupport]
        public async Task<IActionResult> GetVersion([FromRoute] string key, [FromRoute] string version, CancellationToken cancellationToken = default)
        {
            // Like GetNode, this returns the version directly instead of using a context. The
            // facade receives both route strings unparsed.
            var item = await _facade.GetVersionAsync(key, version, cancellationToken);
            // A null version gives a NotFoundResult; no other not-found path exists in this
            // method.
            if (item is null) return NotFound();
            // A found version is returned with status 200 as the body.
            return Ok(item);
        }

        /// <summary>
        /// Create a content version
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version resource</param>
        /// <param name="skipValidation">Skip property model validation</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="201">Content version was successfully created</response>
        /// <response code="202">Content version was successfully created but cannot be validated</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content is not found</response>
        /// <response code="409">Conflict in storing content version</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status201Created)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> CreateVersion([FromRoute] string key, [FromBody, ValidateNever] ContentVersion version, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // The ContentVersion body bypasses MVC validation and goes in as Input; there is no
            // media stream, unlike CreateMediaVersion, which fills the same context type.
            ContentVersionCreateCommandContext context = new()
            {
                Key = key,
                Input = version,
                SkipValidation = skipValidation,
                Prefer = prefer
            };
            // Shares CreateVersionAsync with the multipart action, so whether a stream is present
            // is the only thing that differs between the two calls.
            await _facade.CreateVersionAsync(context, cancellationToken);
            // The created version, or a 202 when it could not be validated, is produced from the
            // context after creation.
            return context.ToActionResult();
        }


        /// <summary>
        /// Patch content version
        /// </summary>
        /// <description>https://www.rfc-editor.org/rfc/rfc7396</description>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version number</param>
        /// <param name="patch">JSON merge patch model</param>
        /// <param name="preconditions">Pre-condition options</param>
        /// <param name="skipValidation">Skip property model validation</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Content version was successfully updated (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="413">Media is too large</response>
        /// <response code="428">Pre-conditions required (content version only)</response>
        /// <response code="500">Server Error</response>
        [HttpPatch("{key:contentKey}/versions/{version:contentVersion}")]
        [Consumes("application/merge-patch+json")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        public async Task<IActionResult> PatchVersion([FromRoute] string key, [FromRoute] string version, [ValidateNever] JsonPatchModel<ContentVersion> patch, Preconditions preconditions, SkipValidation skipValidation, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Unlike PatchNode, this context also carries SkipValidation, which is passed on to
            // the facade together with the version being patched. The body must be
            // application/merge-patch+json because of the Consumes attribute and is not validated
            // by MVC.
            ContentVersionPatchCommandContext context = new()
            {
                Key = key,
                Version = version,
                Patch = patch,
                Preconditions = preconditions,
                SkipValidation = skipValidation,
                Prefer = prefer
            };
            // Preconditions are evaluated downstream from the context; this action checks none of
            // them.
            await _facade.PatchVersionAsync(context, cancellationToken);
            // Whether the response is 200 with the version or 204 is decided by the context, not
            // here.
            return context.ToActionResult();
        }

        /// <summary>
        /// Delete locale
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="locale">Locale to delete content properties for</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Content version was successfully update (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or locale could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="500">Server Error</response>
        [HttpDelete("{key:contentKey}/locales/{locale:locale}")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> DeleteLocale([FromRoute] string key, [FromRoute] string locale, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Unlike DeleteVersion, this action binds no preconditions. The locale comes from the
            // route after the locale constraint matched it.
            ContentLocaleDeleteCommandContext context = new()
            {
                Key = key,
                Locale = locale,
                Prefer = prefer
            };
            // Removing the content properties for that locale happens in the facade; the key and
            // locale are passed on as strings.
            await _facade.DeleteLocaleAsync(context, cancellationToken);
            // The response, the updated version or 204, is produced from the context once the
            // delete completes.
            return context.ToActionResult();
        }

        /// <summary>
        /// Delete content version
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version to delete</param>
        /// <param name="preconditions">Pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <response code="200">Content version is successfully reject (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-condition required</response>
        /// <response code="500">Server Error</response>
        [HttpDelete("{key:contentKey}/versions/{version:contentVersion}")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> DeleteVersion([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Key, version, preconditions and Prefer are all carried, so the version delete can be
            // made conditional on the supplied preconditions.
            ContentVersionDeleteCommandContext context = new()
            {
                Key = key,
                Version = version,
                Preconditions = preconditions,
                Prefer = prefer
            };
            // The facade performs the delete; a 428 for missing preconditions is not produced in
            // this method.
            await _facade.DeleteVersionAsync(context, cancellationToken);
            // The removed version or an empty 204 response comes from the context after the call.
            return context.ToActionResult();
        }


        /// <summary>
        /// Publish version
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version to be updated</param>
        /// <param name="options">Publish content parameters</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content result or NotFoundObjectResult</returns>
        /// <response code="200">Content version is successfully published (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions/{version:contentVersion}:publish")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Publish([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] PublishContentOptions? options = null, CancellationToken cancellationToken = default)
        {
            // Status is chosen at request time by comparing DelayUntil with the current UTC clock.
            // When options or DelayUntil is null, the lifted comparison is false and the status is
            // Published. A DelayUntil one hour ahead gives Scheduled. A time already past gives
            // Published, while DelayPublishUntil still carries that past value to the facade.
            // Force falls back to false when the body is empty.
            ContentUpdateStatusCommandContext context = new()
            {
                Status = options?.DelayUntil > DateTimeOffset.UtcNow
                    ? VersionStatus.Scheduled
                    : VersionStatus.Published,
                Version = version,
                Key = key,
                ForcePublish = options?.Force ?? false,
                DelayPublishUntil = options?.DelayUntil,
                Preconditions = preconditions,
                Prefer = prefer
            };
            // Publish, Ready and Draft all end in UpdateStatusAsync. Only Publish sets
            // ForcePublish and DelayPublishUntil, and the target status is already fixed in the
            // context before the call.
            await _facade.UpdateStatusAsync(context, cancellationToken);
            // The updated version, or 204, is produced from the context, and the
            // ProducesContentLocation attribute applies to that result.
            return context.ToActionResult();
        }

        /// <summary>
        /// Set content to ready for review
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version</param>
        /// <param name="options">Ready content parameters</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content item result or NotFoundObjectResult</returns>
        /// <response code="200">Content version is successfully made ready (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions/{version:contentVersion}:ready")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Ready([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] ReadyContentOptions? options = null, CancellationToken cancellationToken = default)
        {
            // The status is always Ready here. The optional comment is passed on and is null when
            // the body is empty; no force flag is taken.
            ContentUpdateStatusCommandContext context = new()
            {
                Status = VersionStatus.Ready,
                Version = version,
                Key = key,
                Preconditions = preconditions,
                Prefer = prefer,
                Comment = options?.Comment
            };
            // The status change runs through the same facade method as publish and draft, with
            // Ready as the target.
            await _facade.UpdateStatusAsync(context, cancellationToken);
            // The result of the ready transition is produced from the context after the status
            // update.
            return context.ToActionResult();
        }

        /// <summary>
        /// Approve content
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version</param>
        /// <param name="options">Ready content parameters</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content item result or NotFoundObjectResult</returns>
        /// <response code="200">	Content version is successfully updated (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions/{version:contentVersion}:approve")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Approve([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] ApprovalDecisionOptions? options = null, CancellationToken cancellationToken = default)
        {
            // Approve and Reject build the same context type and differ only in Decision. Force
            // defaults to false and Comment to null when no body is sent.
            ContentApprovalDecisionCommandContext context = new()
            {
                Decision = ApprovalDecisionType.Approve,
                Version = version,
                Key = key,
                Comment = options?.Comment,
                Force = options?.Force ?? false,
                Preconditions = preconditions,
                Prefer = prefer
            };
            // Approval goes to ApprovalDecisionAsync rather than UpdateStatusAsync, so the status
            // that follows an approval is not set in this controller.
            await _facade.ApprovalDecisionAsync(context, cancellationToken);
            // The decision result, the version or 204, is produced from the context after the
            // call.
            return context.ToActionResult();
        }

        /// <summary>
        /// Reject content
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version</param>
        /// <param name="options">Ready content parameters</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content result or NotFoundObjectResult</returns>
        /// <response code="200">Content version is successfully rejected (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions/{version:contentVersion}:reject")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Reject([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] ApprovalDecisionOptions? options = null, CancellationToken cancellationToken = default)
        {
            // Identical to Approve except that Decision is Reject; both the comment and the force
            // flag are optional and come from the same ApprovalDecisionOptions body.
            ContentApprovalDecisionCommandContext context = new()
            {
                Decision = ApprovalDecisionType.Reject,
                Version = version,
                Key = key,
                Comment = options?.Comment,
                Force = options?.Force ?? false,
                Preconditions = preconditions,
                Prefer = prefer
            };
            // The rejection is handled by the same facade method as approval, which reads the
            // Decision field to tell the two apart.
            await _facade.ApprovalDecisionAsync(context, cancellationToken);
            // The response after the rejection is produced from the context, like every other
            // status change.
            return context.ToActionResult();
        }

        /// <summary>
        /// Revert to draft
        /// </summary>
        /// <param name="key">Content key identifier</param>
        /// <param name="version">Content version to revert</param>
        /// <param name="preconditions">Options for pre-condition checks</param>
        /// <param name="prefer">Configure response preference</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns>Content result or NotFoundObjectResult</returns>
        /// <response code="200">Content is successfully updated (returns content version)</response>
        /// <response code="204">No content (Returns no content if prefering no response)</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorzed</response>
        /// <response code="403">Access Forbidden</response>
        /// <response code="404">Content or version could not be found</response>
        /// <response code="409">Conflict in storing content</response>
        /// <response code="428">Pre-conditions required</response>
        /// <response code="500">Server Error</response>
        [HttpPost("{key:contentKey}/versions/{version:contentVersion}:draft")]
        [ProducesResponseType(typeof(ContentVersion), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [Headers.ResponseChangeTrackingHeaderSupport]
        [Headers.ProducesContentLocation]
        public async Task<IActionResult> Draft([FromRoute] string key, [FromRoute] string version, Preconditions preconditions, ResponsePreference prefer, CancellationToken cancellationToken = default)
        {
            // Takes no body, so the change to Draft carries no comment and no force flag, only the
            // key, version, preconditions and Prefer.
            ContentUpdateStatusCommandContext context = new()
            {
                Status = VersionStatus.Draft,
                Version = version,
                Key = key,
                Preconditions = preconditions,
                Prefer = prefer,
            };
            // Draft uses UpdateStatusAsync with Draft as the target status, the same path as Ready
            // and publish.
            await _facade.UpdateStatusAsync(context, cancellationToken);
            // The reverted version or 204 is produced from the context after the status update.
            return context.ToActionResult();
        }

        #endregion
    }
}
