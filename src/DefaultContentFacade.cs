/*
 * Serves the content API's service calls by turning public content contracts into CMS content
 * operations and back, reporting each failure on the operation context it was handed instead of
 * throwing. Reads and listings map loaded CMS content to public nodes and versions. Creating,
 * versioning, patching and changing status all follow one path: resolve and map the input onto a
 * writable CMS item, then pass it to SaveAsync. SaveAsync checks locale access, stores any
 * uploaded media blob, runs access and availability checks and validation, and finally saves,
 * turning known save exceptions into typed problems. Every method shares only the injected
 * services and keeps no state of its own between calls.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security;
using System.Security.Principal;
using EPiServer;
using EPiServer.Approvals;
using EPiServer.Approvals.ContentApprovals;
using EPiServer.Applications;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Validation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.Blueprints;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using System.Linq;
using ContentNode = Dalnonix.Cms.Contracts.V1.Content.ContentNode;
using ContentVersion = Dalnonix.Cms.Contracts.V1.Content.ContentVersion;
using MediaData = Dalnonix.Cms.Contracts.V1.Content.MediaData;
using VersionStatus = EPiServer.Core.VersionStatus;
using PublicVersionStatus = Dalnonix.Cms.Contracts.V1.Content.VersionStatus;
using ContentReference = EPiServer.Core.ContentReference;
using ContentType = EPiServer.DataAbstraction.ContentType;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content;

internal partial class DefaultContentFacade : IContentFacade
{
    /// <summary>
    /// Holds the CMS repository behind every write here: save, delete, move to the wastebasket,
    /// move, copy and removal of a locale branch.
    /// </summary>
    private readonly IContentRepository _contentRepository;
    private readonly IContentVersionRepository _versionRepository;
    /// <summary>
    /// Gives the container a wastebasketed item came from, so that undelete and copy can find a
    /// destination for deleted content.
    /// </summary>
    private readonly IParentRestoreRepository _parentRestoreRepository;
    private readonly ContentNodeMapper _nodeMapper;
    private readonly ContentVersionMapper _versionMapper;
    private readonly ContentTypeMapper _contentTypeMapper;
    private readonly ContentReferenceMapper _contentReferenceMapper;
    private readonly AncestorReferencesLoader _ancestorReferenceLoader;
    private readonly EPiContentLoader _contentLoader;
    private readonly EPiContentTypeLoader _epiContentTypeLoader;
    private readonly ContentAssetHelper _contentAssetHelper;
    private readonly IStatusTransitionEvaluator _statusTransitionEvaluator;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;
    private readonly IContentValidationService _validationService;
    private readonly EPiContentNodeLoader _contentNodeLoader;
    private readonly IBlobFactory _blobFactory;
    private readonly IMediaFileValidator _mediaFileValidator;
    private readonly ILanguageBranchRepository _languageBranchRepository;
    private readonly IPrincipalAccessor _principalAccessor;
    /// <summary>
    /// Lists the allowed status moves for a version, maps a public status to a save action, and
    /// decides whether a caller may bypass approval; used by the status and approval operations.
    /// </summary>
    private readonly UpdateStatusTransitionEvaluator _updateStatusTransitionEvaluator;
    private readonly IApprovalEngine _approvalEngine;
    private readonly IApprovalRepository _approvalRepository;
    private readonly IApplicationPreviewResolver _applicationPreviewResolver;
    private readonly IBlueprintFacade _blueprintFacade;
    private readonly ContentTypeAvailabilityService _contentTypeAvailabilityService;
    private readonly IContentTypeRepository _contentTypeRepository;

    /// <summary>
    /// Names the EPiServerException data keys whose messages are passed to the caller as an
    /// InvalidOperation problem when a save fails; any other EPiServerException from Save is not
    /// caught in SaveAsync.
    /// </summary>
    private readonly HashSet<string> _transparentEPiServerExceptionKeys = new(["AvailableSetting", "IsContract"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The suffixes below are matched by MapError against validation property names to rewrite
    /// binding errors into public field paths.
    /// </summary>
    private const string BindingDefinitionSuffix = "Binding.BindingDefinitionKey";
    private const string BindableSuffix = "IContentBindable";
    private const string BindableGuidSuffix = "IContentBindable.ContentGuid";
    private const string BindingGuidSuffix = "Binding.ContentGuid";
    private const string BindableLanguageSuffix = "Binding.Language";

    /// <summary>
    /// Only stores the injected services; nothing is loaded or checked at construction time.
    /// </summary>
    public DefaultContentFacade(
        IContentRepository contentRepository,
        IContentVersionRepository versionRepository,
        IParentRestoreRepository parentRestoreRepository,
        ContentNodeMapper nodeMapper,
        ContentVersionMapper versionMapper,
        ContentTypeMapper contentTypeMapper,
        ContentReferenceMapper contentReferenceMapper,
        AncestorReferencesLoader ancestorReferenceLoader,
        EPiContentLoader contentLoader,
        EPiContentTypeLoader epiContentTypeLoader,
        ContentAssetHelper contentAssetHelper,
        IStatusTransitionEvaluator statusTransitionEvaluator,
        IContentAccessEvaluator contentAccessEvaluator,
        IContentValidationService validationService,
        EPiContentNodeLoader contentNodeLoader,
        IBlobFactory blobFactory,
        IMediaFileValidator mediaFileValidator,
        ILanguageBranchRepository languageBranchRepository,
        IPrincipalAccessor principalAccessor,
        UpdateStatusTransitionEvaluator updateStatusTransitionEvaluator,
        IApprovalEngine approvalEngine,
        IApprovalRepository approvalRepository,
        IApplicationPreviewResolver applicationPreviewResolver,
        IBlueprintFacade blueprintFacade,
        ContentTypeAvailabilityService contentTypeAvailabilityService,
        IContentTypeRepository contentTypeRepository)
    {
        _contentRepository = contentRepository;
        _versionRepository = versionRepository;
        _parentRestoreRepository = parentRestoreRepository;
        _nodeMapper = nodeMapper;
        _versionMapper = versionMapper;
        _contentTypeMapper = contentTypeMapper;
        _contentReferenceMapper = contentReferenceMapper;
        _ancestorReferenceLoader = ancestorReferenceLoader;
        _contentLoader = contentLoader;
        _epiContentTypeLoader = epiContentTypeLoader;
        _contentAssetHelper = contentAssetHelper;
        _statusTransitionEvaluator = statusTransitionEvaluator;
        _contentAccessEvaluator = contentAccessEvaluator;
        _validationService = validationService;
        _contentNodeLoader = contentNodeLoader;
        _blobFactory = blobFactory;
        _mediaFileValidator = mediaFileValidator;
        _languageBranchRepository = languageBranchRepository;
        _principalAccessor = principalAccessor;
        _updateStatusTransitionEvaluator = updateStatusTransitionEvaluator;
        _approvalEngine = approvalEngine;
        _approvalRepository = approvalRepository;
        _applicationPreviewResolver = applicationPreviewResolver;
        _blueprintFacade = blueprintFacade;
        _contentTypeAvailabilityService = contentTypeAvailabilityService;
        _contentTypeRepository = contentTypeRepository;
    }

    /// <summary>
    /// Returns null both for system content and for a key or version that can't be found, so
    /// callers can't tell the two apart; PatchVersionAsync and ApprovalDecisionAsync rely on this
    /// null.
    /// </summary>
    public Task<ContentVersion?> GetVersionAsync(string key, string? version, CancellationToken cancellationToken = default)
    {
        // System content keys are never exposed as versions, so they are reported the same way as
        // a missing item.
        if (SystemContent.AllKeys.Contains(key))
        {
            return Task.FromResult((ContentVersion?)null);
        }
        // The final argument lets the lookup find deleted items too, so a deleted item's version
        // is still returned here.
        if (_contentLoader.GetContentVersion(key, version, "", true) is { } internalContent)
        {
            return Task.FromResult(_versionMapper.MapToPublic(internalContent));
        }

        return Task.FromResult((ContentVersion?)null);
    }

    /// <summary>
    /// Deleted nodes are returned only when the caller accepts removed resources; a missing node
    /// gives null, with no problem recorded on any context.
    /// </summary>
    public async Task<ContentNode?> GetNodeAsync(string key, AcceptResource accept = AcceptResource.Full, CancellationToken cancellationToken = default)
    {
        var contentNode = await _contentNodeLoader.GetNodeAsync(key, allowDeleted: accept.HasFlag(AcceptResource.Removed), cancellationToken: cancellationToken);
        if (contentNode != null)
        {
            return _nodeMapper.MapToPublic(contentNode);
        }

        return null;
    }

    /// <summary>
    /// Lists versions newest first, across all content or for one key, filtered by locale and
    /// status and paged by the query options.
    /// </summary>
    public async Task ListVersionsAsync(ContentVersionListQueryContext context, CancellationToken cancellationToken = default)
    {
        ContentReference? contentLink = null;

        if (context.Key != null)
        {
            // Restricted system content answers with an empty list instead of not found, so its
            // presence isn't hidden but its versions aren't shown.
            if (SystemContent.Restricted.Contains(context.Key))
            {
                context.Empty();
                return;
            }
            var item = _contentLoader.GetContentVersion(context.Key, "", context.Locale ?? "");
            if (item == null)
            {
                context.NotFound();
                return;
            }
            // The version part is stripped so the filter matches every version of the item, not
            // only the one that was loaded.
            contentLink = item.ContentLink.ToReferenceWithoutVersion();
        }

        // A locales option in which no entry can be turned into a culture gives an empty result
        // rather than an unfiltered list.
        if (!TryMapVersionFilter(context, contentLink, out var filter))
        {
            context.Empty();
            return;
        }

        var options = context.Options;
        // Paging is done by the repository: with a page index of 2 and a page size of 10, it skips
        // 20 rows and takes 10, and also reports the total count across all pages.
        var content = _versionRepository.List(
            filter,
            options.PageIndex * options.PageSize,
            options.PageSize,
            out var totalCount);

        // Non-localizable items have an empty locale, and they only belong in the result when no
        // locale filter is set or the filter includes the invariant culture.
        bool shouldIncludeNonLocalizable = (filter.Languages == null || filter.Languages.Contains(CultureInfo.InvariantCulture));
        // The total count comes from the repository before the locale filtering below, so a page
        // can hold fewer items than the count suggests.
        context.Result = PagedEnumerable.Create(
            _contentLoader.GetItems(content.Select(x => x.ContentLink), false, false)
                .Where(x => shouldIncludeNonLocalizable || x.Locale().Length > 0)
                .Select(x => _versionMapper.MapToPublic(x)),
            options.PageIndex,
            options.PageSize,
            totalCount);
    }

    /// <summary>
    /// Creates a content item with its first version; all mapping and validation happen in
    /// MapContentAsync, and SaveAsync does the actual write.
    /// </summary>
    public async Task CreateAsync(ContentCreateCommandContext context, CancellationToken cancellationToken = default)
    {
        // A null result means a problem or model error was already recorded on the context, so the
        // method just stops.
        var mappedContent = await MapContentAsync(context, dryRun: false, cancellationToken);
        if (mappedContent is null)
        {
            return;
        }

        var (internalContent, saveAction) = mappedContent.Value;

        // The prefix makes field errors point into the initialVersion part of the request, for
        // example initialVersion.properties.Title.
        var internalReference = await SaveAsync(context, internalContent, saveAction, prefix: "initialVersion.", cancellationToken: cancellationToken);
        if (internalReference is null)
        {
            return;
        }

        if (context.ReturnRepresentation)
        {
            // The saved item is reloaded at NoAccess, so the new representation is returned even
            // when the caller's read rights on it aren't checked.
            var savedContent = _contentLoader.GetContent(internalReference, false, false, false, AccessLevel.NoAccess);
            context.Result = new NewContentNode(_nodeMapper.MapToPublic(savedContent), _versionMapper.MapToPublic(savedContent));
        }
        else
        {
            // Without a representation, only the key and the saved version identifier are reported
            // back to the caller.
            context.Key = context.Input.Key;
            context.Version = ContentVersionMapper.MapToPublic(internalReference);
        }
    }

    /// <summary>
    /// Shared by create and validate-create: it validates the request, builds an unsaved CMS item
    /// under the resolved parent and maps the initial version onto it. It returns the item and its
    /// save action, or null after recording why.
    /// </summary>
    private async Task<(IContent ExtendedContent, SaveAction SaveAction)?>MapContentAsync<TResult>(NewContentCommandContext<TResult> context, bool dryRun, CancellationToken cancellationToken) where TResult : class
    {
        var input = context.Input;
        var skipValidation = context.SkipValidation;
        var key = input.Key;

        // A missing key is replaced with a generated one, but the local copy stays empty, so the
        // existing-item check below is skipped for generated keys.
        if (string.IsNullOrEmpty(key))
        {
            input.Key = ContentKey.New();
        }
        else if (SystemContent.Hidden.Contains(key))
        {
            // Only a model error is added here; ValidateModel below is what stops the request.
            context.AddModelError($"The provided key '{key}' is reserved for system use.", "key");
        }

        if (!context.ValidateModel())
        {
            return null;
        }

        // The blueprint is merged into the initial version before anything is mapped, so its
        // composition and properties go through the same mapping and validation as the caller's
        // own.
        if (!await ValidateAndApplyBlueprintAsync(context, input, cancellationToken))
        {
            return null;
        }

        IContent? internalContent;
        if (!string.IsNullOrEmpty(key))
        {
            // Includes deleted items, so a key still held by a wastebasketed item also counts as
            // taken.
            internalContent = _contentLoader.GetContentVersion(key, "", "", false, true, true);
            if (internalContent != null)
            {
                // The method doesn't return on a clash; later steps still run, so other errors are
                // gathered along with the 409 conflict.
                var conflictMessage = internalContent.IsDeleted
                    ? $"The content item with key '{key}' has been deleted and must be undeleted rather than recreated to be restored."
                    : $"A content item with the key '{key}' already exists.";
                context.AddError(conflictMessage, field: "key", errorType: "ConflictingResource");
                context.ProblemIfNone("ConflictingResource", conflictMessage, 409);
            }
        }

        // Builds the default CMS item for the resolved parent, content type and locale, and gives
        // it the requested key as its GUID.
        if (!CreateNewInternalContent(context, input, dryRun, out internalContent) || internalContent == null)
        {
            return null;
        }

        // Must run before mapping, so that an upload's new blob key is part of the version being
        // mapped.
        AssignNewMediaKeyForUploads(context, input.InitialVersion);
        // The initialVersion prefix makes mapping errors point at that part of the request.
        var mappingContext = new ContentVersionMappingContext(context, "initialVersion")
        {
            ContentType = input.ContentType,
            Container = input.Container,
            Owner = input.Owner,
            Public = input.InitialVersion,
            Internal = internalContent,
            SkipValidation = skipValidation
        };

        try
        {
            if (!await _versionMapper.MapToInternalAsync(mappingContext))
            {
                return null;
            }
        }
        catch (EPiServerException e) when (e.Data.Contains("IsContract"))
        {
            // The CMS reports a contract content type through this data key; it is turned into an
            // InvalidOperation problem instead of propagating.
            context.Problem("InvalidOperation", e.Message);
            return null;
        }

        // A new item starts from the default save action, plus whatever the validation-skip
        // setting adds.
        return (internalContent, EvaluateSaveAction(internalContent.IsVersionable(), skipValidation, SaveAction.Default));
    }

    /// <summary>
    /// Runs the same mapping as CreateAsync but as a dry run; nothing is saved and the outcome is
    /// reported through Evaluated.
    /// </summary>
    public async Task ValidateCreateAsync(ContentValidateCommandContext context, CancellationToken cancellationToken = default)
    {
        var mappedContent = await MapContentAsync(context, dryRun: true, cancellationToken);
        if (mappedContent is null)
        {
            return;
        }

        var (internalContent, saveAction) = mappedContent.Value;
        // ValidateOnly returns true when validation finished, even with errors; the errors
        // themselves are added to the context.
        context.Evaluated = ValidateOnly(context, internalContent, saveAction, prefix: "initialVersion.");
    }

    /// <summary>
    /// For an upload, the version gets a fresh blob identifier built from the uploaded file's
    /// extension: a media name "photo.jpg" gives the extension ".jpg". Any media key the caller
    /// sent is replaced.
    /// </summary>
    private static void AssignNewMediaKeyForUploads(OperationContext context, ContentVersion version)
    {
        if (context is IMediaUploadCommandContext { MediaName: not null } mediaUploadContext)
        {
            version.Media = new MediaData
            {
                Key = Blob.NewBlobIdentifierSegment(Path.GetExtension(mediaUploadContext.MediaName))
            };
        }
    }

    /// <summary>
    /// Fills the initial version from a blueprint: the blueprint must exist and have the same
    /// content type, compared without regard to case. Values the caller sent are kept.
    /// </summary>
    private async Task<bool> ValidateAndApplyBlueprintAsync(
        OperationContext context,
        NewContent input,
        CancellationToken cancellationToken)
    {
        var blueprintKey = input.Blueprint;
        if (string.IsNullOrEmpty(blueprintKey))
        {
            return true;
        }

        var blueprint = await _blueprintFacade.GetAsync(blueprintKey, cancellationToken);
        if (blueprint is null)
        {
            context.AddModelError($"Unable to find a blueprint with key '{blueprintKey}'.", "blueprint");
            return false;
        }

        if (!string.Equals(input.ContentType, blueprint.ContentType, StringComparison.OrdinalIgnoreCase))
        {
            context.AddModelError(
                $"The blueprint's content type '{blueprint.ContentType}' does not match the requested content type '{input.ContentType}'.",
                "blueprint");
            return false;
        }

        var contentVersion = input.InitialVersion;
        // A composition only comes from the blueprint when the caller didn't send one.
        contentVersion.Composition ??= blueprint.Content.Composition;

        // TryAdd keeps a property the caller already set, so blueprint values only fill the gaps.
        foreach (var (propertyName, propertyData) in blueprint.Content.Properties)
        {
            contentVersion.Properties.TryAdd(propertyName, propertyData);
        }

        return true;
    }

    /// <summary>
    /// Adds a new version to an existing item, based on the version named in the input or, if none
    /// is named, on the one the loader picks.
    /// </summary>
    public async Task CreateVersionAsync(
        ContentVersionCreateCommandContext context, CancellationToken cancellationToken = default)
    {
        var result = await MapVersionAsync(context, cancellationToken);
        if (result is null)
        {
            return;
        }

        var (internalContent, saveAction) = result.Value;
        // No prefix is used, because the request body is itself the version, so field errors go
        // straight to properties.
        var internalReference = await SaveAsync(
            context, internalContent, saveAction, cancellationToken: cancellationToken);
        if (internalReference is null)
        {
            return;
        }

        if (context.ReturnRepresentation)
        {
            var saved = _contentLoader.GetContent(internalReference);
            context.Result = _versionMapper.MapToPublic(saved);
        }
        else
        {
            context.Version = ContentVersionMapper.MapToPublic(internalReference);
        }
    }

    /// <summary>
    /// Dry-run counterpart of CreateVersionAsync: it maps and validates the new version but never
    /// saves it.
    /// </summary>
    public async Task ValidateVersionAsync(
        ContentVersionValidateCommandContext context, CancellationToken cancellationToken = default)
    {
        var result = await MapVersionAsync(context, cancellationToken);
        if (result is null)
        {
            return;
        }

        var (internalContent, saveAction) = result.Value;
        context.Evaluated = this.ValidateOnly(context, internalContent, saveAction, "");
    }

    /// <summary>
    /// Resolves the base version, rejects deleted, single-version and wrongly localised items, and
    /// maps the input onto a writable clone with the ForceNewVersion save action.
    /// </summary>
    private async Task<(IContent ExtendedContent, SaveAction SaveAction)?> MapVersionAsync<TResult>(
        NewContentVersionCommandContext<TResult> context, CancellationToken cancellationToken) where TResult : class
    {
        var input = context.Input;
        var contentKey = context.Key;
        var skipValidation = context.SkipValidation;

        // The key from the route fills in a key missing from the body; a key already in the body
        // is used as sent for the lookup below.
        if (string.IsNullOrEmpty(input.Key))
        {
            input.Key = contentKey;
        }

        if (!context.ValidateRestrictedResource())
        {
            return null;
        }

        if (!context.ValidateModel())
        {
            return null;
        }

        // Looks the base version up by key, version and locale, including deleted items, so that a
        // deleted item can be reported as deleted rather than missing.
        var internalContent = _contentLoader.GetContentVersion(input.Key, input.Version, input.Locale, false, true, true);
        if (internalContent == null)
        {
            // When a named version is missing, the item is looked up again without version or
            // locale, to tell a wrong version apart from a wrong key.
            if (!string.IsNullOrEmpty(input.Version))
            {
                var content = _contentLoader.GetContentVersion(contentKey, "", "", false, true);
                if (content != null)
                {
                    if (content.IsDeleted)
                    {
                        // A deleted item reports Deleted even when only its version was missing.
                        context.Deleted();
                        return null;
                    }

                    context.Problem("InvalidOperation", $"Unable to create a new version of content with key '{contentKey}' based on version '{input.Version}' as it could not be found. Please note that the version identifier may be omitted when creating a new content version.");
                    return null;
                }
            }

            context.NotFound();
            return null;
        }

        // Runs only after the base version was found, so a failed lookup never changes the input.
        AssignNewMediaKeyForUploads(context, input);

        if (internalContent.IsDeleted)
        {
            context.Deleted();
            return null;
        }

        // Single-version content types can't take a new version; the message names the public
        // content type.
        if (!internalContent.IsVersionable())
        {
            context.Problem("InvalidOperation", $"Unable to create new version for content with key '{contentKey}'. This content is an instance of a content type '{_contentTypeMapper.MapToPublic(internalContent.ContentTypeID)}' that only support a single version.");
            return null;
        }

        // A locale is refused only when the type is neither localizable nor able to return a
        // locale.
        if (!string.IsNullOrEmpty(input.Locale) && !internalContent.IsLocalizable() && !internalContent.CanReturnLocale())
        {
            context.AddModelError("A locale should not be provided when creating content of a non-localized content type.", "locale");
            return null;
        }

        // The clone is mapped onto, so the loaded base version isn't changed when mapping fails
        // partway.
        var mappingContext = new ContentVersionMappingContext(context)
        {
            ContentType = _contentTypeMapper.MapToPublic(internalContent.ContentTypeID),
            Public = input,
            Internal = internalContent.CreateWritableClone(),
            SkipValidation = skipValidation
        };

        if (!await _versionMapper.MapToInternalAsync(mappingContext))
        {
            return null;
        }

        // Checked after mapping, because only the mapped clone shows whether the media points at a
        // new blob.
        if (!await ValidateMediaDataExistsAsync(input.Media?.Key, context, internalContent, mappingContext.Internal, cancellationToken))
        {
            return null;
        }

        internalContent = mappingContext.Internal;

        // ForceNewVersion makes the save create a new version rather than overwrite the base one.
        return (internalContent, EvaluateSaveAction(internalContent.IsVersionable(), skipValidation, SaveAction.ForceNewVersion));
    }

    /// <summary>
    /// Makes sure that a media key pointing at a different blob refers to one already stored; it
    /// returns false after adding a media.key model error.
    /// </summary>
    private async Task<bool> ValidateMediaDataExistsAsync(string? mediaKey, OperationContext context, IContent internalContent, IContent mappedContent, CancellationToken cancellationToken)
    {
        if (context is IMediaUploadCommandContext {MediaStream: not null})
        {
            // skipping check for update with file upload
            return true;
        }
        // Only applies when both items are media and the mapped blob ID differs from the existing
        // one; a media item keeping its blob, or non-media content, passes.
        if (internalContent is IContentMedia content
            && mappedContent is IContentMedia mappedContentMedia
            && mappedContentMedia.BinaryData != null
            && mappedContentMedia.BinaryData.ID != content.BinaryData?.ID) // mapped a new media to be uploaded
        {
            var blob = _blobFactory.GetBlob(mappedContentMedia.BinaryData.ID);

            if (!await blob.ExistsAsync(cancellationToken))
            {
                context.AddModelError($"The media data with key '{mediaKey}' does not exist.", "media.key");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Patches a draft version in place: the patch is merged into the current public version,
    /// mapped onto a clone and saved over the same version.
    /// </summary>
    public async Task PatchVersionAsync(
        ContentVersionPatchCommandContext context,
        CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        // Loads the public version first, because both the precondition check and the patch merge
        // work on it.
        context.Existing = await GetVersionAsync(context.Key, context.Version, cancellationToken);
        if (context.Existing is null)
        {
            // Report a deleted node as such rather than as not found.
            var node = await GetNodeAsync(context.Key, AcceptResource.Removed, cancellationToken);
            if (node is not null)
            {
                // A node that still exists but is marked deleted is reported as Deleted; any other
                // case is reported as not found.
                if (node.Deleted.HasValue)
                {
                    context.Deleted();
                    return;
                }
            }
            context.NotFound();
            return;
        }

        if (!context.CheckPrecondition())
        {
            return;
        }

        // Apply the patch before model validation so the merged content is what gets validated.
        context.ApplyPatch();

        if (!context.ValidateModel())
        {
            return;
        }

        // The CMS item is loaded again here because mapping needs the internal item, not the
        // public version loaded above.
        context.InternalExisting = _contentLoader.GetContentVersion(context.Key, context.Version, "", false, true, true);
        if (context.InternalExisting is null)
        {
            context.NotFound();
            return;
        }

        // Only versionable items have a status to check; single-version items can always be
        // patched.
        if (context.InternalExisting.IsVersionable() && context.InternalExisting.Status() != VersionStatus.CheckedOut)
        {
            context.Problem("InvalidOperation", $"Only versions in status 'draft' can be patched. The version '{context.Version}' of content item '{context.Key}' is currently in status '{ContentVersionMapper.MapToPublic(context.InternalExisting.Status())}'.");
            return;
        }

        // Patch mode lets the mapper update only the fields present in the merged input.
        var mappingContext = new ContentVersionMappingContext(context)
        {
            ContentType = context.Existing.ContentType,
            Public = context.Patched,
            Internal = context.InternalExisting.CreateWritableClone(),
            SkipValidation = context.SkipValidation,
            Patch = true
        };

        if (!await _versionMapper.MapToInternalAsync(mappingContext))
        {
            return;
        }

        var internalContent = mappingContext.Internal;

        // The existing item and the mapped clone are compared to detect a media blob change.
        if (!await ValidateMediaDataExistsAsync(context.Patched.Media?.Key, context, context.InternalExisting, internalContent, cancellationToken))
        {
            return;
        }

        // ForceCurrentVersion makes the save overwrite the draft instead of creating a new
        // version.
        var saveAction = EvaluateSaveAction(internalContent.IsVersionable(), context.SkipValidation, SaveAction.ForceCurrentVersion);
        var internalReference = await SaveAsync(context, internalContent, saveAction, cancellationToken: cancellationToken);
        if (internalReference is null)
        {
            return;
        }

        if (context.ReturnRepresentation)
        {
            var saved = _contentLoader.GetContent(internalReference);
            context.Result = _versionMapper.MapToPublic(saved);
        }
    }

    /// <summary>
    /// Used for access refusals, so a 403 always replaces any validation errors collected before
    /// it.
    /// </summary>
    private static void Refuse(OperationContext context, string? detail)
    {
        // A rejected request answers with a single problem: drop everything gathered so far.
        context.ClearErrors();
        context.Problem(detail: detail, status: StatusCodes.Status403Forbidden);
    }

    /// <summary>
    /// Adds the error and sets a 400 InvalidOperation problem only if no problem was set yet, so an
    /// earlier, more specific problem is kept.
    /// </summary>
    private static void ReportFinding(OperationContext context, string detail)
    {
        context.AddError(detail, errorType: "InvalidOperation");
        context.ProblemIfNone("InvalidOperation", detail, 400);
    }

    // Editing content in a locale requires edit access to that locale, and the locale must be enabled.
    private bool ValidateLocaleEditAccess(OperationContext context, IContent content, out bool refused)
    {
        // Content without a named locale, such as invariant content, always passes.
        refused = false;
        if (content is ILocale { Language: { Name.Length: > 0 } language })
        {
            var branch = this._languageBranchRepository.Load(language);

            // A locale that can't be loaded skips the access check and falls to the enabled check
            // below.
            if (branch != null && !branch.QueryEditAccessRights(this._principalAccessor.Principal))
            {
                Refuse(context, $"Access to locale '{language.Name}' is denied.");
                refused = true;
                return false;
            }

            // A missing or disabled locale is only a finding: refused stays false, so callers go
            // on collecting errors.
            if (branch == null || !branch.Enabled)
            {
                ReportFinding(context, $"The locale '{language.Name}' must be enabled before you can create or edit content in it.");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Deletes an item, either permanently or by moving it to the wastebasket, after the
    /// precondition check.
    /// </summary>
    public async Task DeleteAsync(
        ContentDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        var internalContent = await _contentNodeLoader.GetNodeAsync(context.Key, context.Permanent, cancellationToken: cancellationToken);
        if (internalContent is null)
        {
            context.NotFound();
            return;
        }

        // The result is set before the deletion, so the response carries the node as it was before
        // removal.
        context.Result = _nodeMapper.MapToPublic(internalContent);
        if (!context.CheckPrecondition())
        {
            return;
        }

        try
        {
            // A permanent delete passes true to the repository delete, while a soft delete only
            // moves the item and its subtree to the wastebasket.
            if (context.Permanent)
            {
                _contentRepository.Delete(internalContent.ContentLink, true);
            }
            else
            {
                _contentRepository.MoveToWastebasket(internalContent.ContentLink);
            }
        }
        catch (AccessDeniedException)
        {
            context.Problem(detail: $"Access was denied to delete content with key '{context.Key}'.", status: StatusCodes.Status403Forbidden);
        }
        catch (ApplicationEntryPointException e)
        {
            // An item that is, or contains, an application's entry point can't be deleted; the
            // message names the application.
            context.Problem("InvalidOperation", $"Cannot delete content with key '{context.Key}' because it, or one of its subpages, is set as entry point for the '{e.Application.Name}' application.");
        }
    }

    /// <summary>
    /// Deletes one version, refusing single-version items and published versions that aren't patch
    /// versions.
    /// </summary>
    public async Task DeleteVersionAsync(ContentVersionDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        var internalContent = _contentLoader.GetContentVersion(context.Key, context.Version);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }

        if (!internalContent.IsVersionable())
        {
            context.Problem("InvalidOperation", $"Unable to delete version '{context.Version}' of content item '{context.Key}' as it is a non-versioned content type.");
            return;
        }

        // A published patch version may still be deleted; any other published version has to be
        // replaced by a newer published one first.
        if (internalContent.Status() == VersionStatus.Published && !internalContent.IsPatchVersion())
        {
            context.Problem("InvalidOperation", $"Unable to delete version '{context.Version}' of content item '{context.Key}'. Published versions cannot be deleted until another version is published.");
            return;
        }

        // The result is set before the delete, so the response shows the version that was removed.
        context.Result = _versionMapper.MapToPublic(internalContent);
        if (!context.CheckPrecondition())
        {
            return;
        }

        try
        {
            // The repository also refuses the first or master version; that case is mapped from
            // its exact exception message below.
            _versionRepository.Delete(internalContent.ContentLink);
        }
        catch (AccessDeniedException)
        {
            context.Problem(detail: $"Access was denied to delete version '{context.Version}' of content item '{context.Key}'.", status: StatusCodes.Status403Forbidden);
        }
        catch (ArgumentException e) when (e.Message == "The selected version is published or the current master version for a language and cannot be deleted")
        {
            // Matches only this exact repository message; any other ArgumentException propagates.
            context.Problem("InvalidOperation", $"Unable to delete version '{context.Version}' of content item '{context.Key}'. The first version cannot be deleted until another version is published.");
        }
    }

    /// <summary>
    /// Removes one locale branch of an item; the primary locale can't be removed.
    /// </summary>
    public async Task DeleteLocaleAsync(ContentLocaleDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        // Only a published version in the locale is looked up, so a locale with drafts only is
        // reported as not found.
        var internalContent = _contentLoader.GetContentVersion(context.Key, locale: context.Locale, onlyPublished: true);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }

        // The item's own locale is compared with its master language; for content that isn't
        // ILocalizable this check is skipped.
        if (internalContent is ILocalizable { Language: var currentLanguage } localizable && currentLanguage.Equals(localizable.MasterLanguage))
        {
            context.Problem("InvalidOperation", $"Unable to delete locale '{context.Locale}' of content item '{context.Key}' as it is the primary locale.");
            return;
        }

        try
        {
            // Delete access is required on the item; a denial becomes a 403.
            _contentRepository.DeleteLanguageBranch(internalContent.ContentLink, context.Locale, AccessLevel.Delete);
        }
        catch (AccessDeniedException)
        {
            context.Problem(detail: $"Access was denied to delete locale '{context.Locale}' of content item '{context.Key}'.", status: StatusCodes.Status403Forbidden);
            return;
        }

        // Maps the version loaded before the branch was removed.
        context.Result = _versionMapper.MapToPublic(internalContent);
    }

    /// <summary>
    /// Opens a media version's binary for download; a missing item, non-media content, no binary or
    /// a missing blob all report not found.
    /// </summary>
    public async Task GetMediaAsync(MediaDownloadContext context, CancellationToken cancellationToken = default)
    {
        var internalContent = _contentLoader.GetContentVersion(context.Key, context.Version);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }

        if (internalContent is not IContentMedia mediaContent)
        {
            context.NotFound();
            return;
        }

        if (mediaContent.BinaryData == null)
        {
            context.NotFound();
            return;
        }

        Stream stream;
        try
        {
            // Opening can fail when the binary data points at a blob that no longer exists in
            // storage.
            stream = await mediaContent.BinaryData.OpenReadAsync(cancellationToken);
        }
        catch (BlobNotFoundException)
        {
            context.NotFound();
            return;
        }

        // The open stream is handed to the result and not disposed here.
        context.Result = new MediaDownload(stream, mediaContent.MimeType);
    }

    /// <summary>
    /// Lists preview URLs for a version across applications; hidden keys report not found and
    /// restricted keys report an empty list.
    /// </summary>
    public async Task GetPreviewsAsync(ContentPreviewQueryContext context, CancellationToken cancellationToken = default)
    {
        if (SystemContent.Hidden.Contains(context.Key))
        {
            context.NotFound();
            return;
        }

        if (SystemContent.Restricted.Contains(context.Key))
        {
            context.Empty();
            return;
        }

        var internalContent = _contentLoader.GetContentVersion(context.Key, context.Version);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }
        // The item was already found above; the reference is resolved again by key and version to
        // give the preview resolver an exact version.
        var contentReference = _contentReferenceMapper.MapToInternal(context.Key, context.Version);
        if (ContentReference.IsNullOrEmpty(contentReference))
        {
            context.NotFound();
            return;
        }

        // A locale is only set when the version's locale parses; invariant content gets null.
        var applicationPreviewContext = new ApplicationPreviewContext
        {
            Application = null,
            Locale = CultureInfoExtensions.TryGet(internalContent.Locale(), out var locale) ? locale : null,
            Mode = ApplicationPreviewContextMode.Display,
            UsePreviewTokens = true,
            ForceAbsoluteUrls = true
        };
        // Previews without a URL are dropped before counting, so the total only counts usable
        // previews.
        var applicationPreviews = (await _applicationPreviewResolver.GetPreviewsAsync(contentReference, applicationPreviewContext, cancellationToken)).ToList()
            .Where(p => !string.IsNullOrEmpty(p.Url))
            .ToList();

        var results = applicationPreviews
            .Select(p => new Preview
            {
                Application = p.ApplicationName,
                Url = p.Url,
            });

        // The requested page is cut from the full filtered list, whose count is the total.
        context.Result = results.SlicePage(context.Options);
    }

    /// <summary>
    /// Restores a wastebasketed item to the container it was deleted from; an item that isn't
    /// deleted is left alone and still reported as success.
    /// </summary>
    public async Task UndeleteAsync(ContentUndeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        var content = await _contentNodeLoader.GetNodeAsync(context.Key, allowDeleted: true, cancellationToken: cancellationToken);
        if (content is null)
        {
            context.NotFound();
            return;
        }

        // Stays empty when nothing is moved, and in that case the node already loaded is returned
        // as is.
        var internalReference = ContentReference.EmptyReference;
        if (content.Deleted.HasValue)
        {
            // A deleted item that isn't a direct child of the wastebasket was deleted along with
            // an ancestor, so the caller has to restore that container instead.
            if (content.ParentLink != ContentReference.WasteBasket)
            {
                context.ContainerDeleted();
                return;
            }

            // Gets the original parent link, which is then loaded including deleted items.
            var destinationLink = _parentRestoreRepository.GetParentLink(content.ContentLink);
            var destinationContent = await _contentNodeLoader.GetNodeAsync(destinationLink, true, true, true, cancellationToken: cancellationToken);
            if (destinationContent is null)
            {
                context.NotFound();
                return;
            }

            // A destination that is itself deleted can't take the item; the caller has to restore
            // it first.
            if (destinationContent.Deleted.HasValue)
            {
                context.ContainerDeleted();
                return;
            }

            try
            {
                // Moving out of the wastebasket is the restore; the returned reference is used
                // below to reload the node.
                internalReference = _contentRepository.Move(content.ContentLink, destinationLink);
            }
            catch (AccessDeniedException e)
            {
                context.Problem(detail: AccessControlListMapper.MapAccessDeniedToPublic(_contentReferenceMapper.MapToPublic(e.ContentLink)?.Key!, e), status: StatusCodes.Status403Forbidden);
                return;
            }
        }

        if (context.ReturnRepresentation)
        {
            // Reloads after a move so the returned node shows its restored parent and no deleted
            // marker.
            if (!ContentReference.IsNullOrEmpty(internalReference))
            {
                content = await _contentNodeLoader.GetNodeAsync(internalReference, true, cancellationToken: cancellationToken);
            }

            context.Result = _nodeMapper.MapToPublic(content);
        }
    }

    /// <summary>
    /// Copies an item under a container, an owner's asset folder, or by default its current parent.
    /// </summary>
    public async Task CopyAsync(ContentCopyCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        var options = context.Options;
        // Container and owner both pick a destination, so giving both is a model error.
        if (!String.IsNullOrEmpty(options.Container) && !String.IsNullOrEmpty(options.Owner))
        {
            context.AddModelError("The 'container' and 'owner' options cannot be combined.", "container");
            return;
        }

        if (!context.ValidateModel())
        {
            return;
        }

        // Deleted source items can only be copied when the caller accepts removed resources.
        var sourceContent = _contentLoader.GetContentVersion(context.Key, "", "", false, context.AcceptResource.HasFlag(AcceptResource.Removed));
        if (sourceContent is null)
        {
            context.NotFound();
            return;
        }

        ContentReference targetParentRef;
        // An owner's asset folder is created if missing, so copying an asset to an item that has
        // none yet works.
        if (options.Owner != null)
        {
            targetParentRef = _contentReferenceMapper.MapToInternalOwner(options.Owner, createAssetFolderIfMissing: true);
            if (ContentReference.IsNullOrEmpty(targetParentRef))
            {
                context.AddModelError($"Content item with key '{options.Owner}' doesn't support assets.", "owner");
                return;
            }
        }
        else if (string.IsNullOrEmpty(options.Container))
        {
            // With no destination given, the copy goes next to the source; a wastebasketed source
            // uses the container it was deleted from.
            var currentParentReference = sourceContent.ParentLink;
            if (currentParentReference == ContentReference.WasteBasket)
            {
                currentParentReference = _parentRestoreRepository.GetParentLink(sourceContent.ContentLink);
            }

            var currentParent = _contentLoader.GetContent(currentParentReference, context.AcceptResource.HasFlag(AcceptResource.Removed));

            if (currentParent is null)
            {
                context.Problem("InvalidOperation", $"Unable to copy content item with key '{context.Key}' as the container does not exist.");
                return;
            }

            if (currentParent.IsDeleted)
            {
                context.Problem("InvalidOperation", $"Unable to copy content item with key '{context.Key}' as the container is deleted. Please provide another destination container.");
                return;
            }

            targetParentRef = currentParentReference;
        }
        else
        {
            // An explicit container must exist; if it is deleted, the message depends on whether
            // the caller asked to see removed resources.
            var targetParent = _contentLoader.GetContentVersion(options.Container, "", "", false, context.AcceptResource.HasFlag(AcceptResource.Removed));
            if (targetParent is null)
            {
                context.AddModelError($"Unable to find a content item with key '{options.Container}'.", "container");
                return;
            }

            if (targetParent.IsDeleted)
            {
                // Callers that didn't ask for removed resources get the same not-found message as
                // for a missing key, so deleted containers stay hidden from them.
                if (context.AcceptResource.HasFlag(AcceptResource.Removed))
                {
                    context.AddModelError($"Unable to copy content item to container with key '{options.Container}' as it is deleted. Please provide another destination container.", "container");
                }
                else
                {
                    context.AddModelError($"Unable to find a content item with key '{options.Container}'.", "container");
                }

                return;
            }

            targetParentRef = targetParent.ContentLink;
        }

        ContentReference copiedReference;
        try
        {
            // Needs read access on the source and create access on the destination; passing
            // workForMaster as false copies without using master-language work.
            copiedReference = _contentRepository.Copy(sourceContent.ContentLink, targetParentRef, AccessLevel.Read, AccessLevel.Create, workForMaster: false);
        }
        catch (AccessDeniedException e) when (options.Owner is not null)
        {
            // When copying to an owner, the denial is reported against the owner's key, since the
            // asset folder may only just have been created.
            context.Problem(detail: AccessControlListMapper.MapAccessDeniedToPublic(options.Owner, e), status: StatusCodes.Status403Forbidden);
            return;
        }
        catch (AccessDeniedException e)
        {
            // Any other denial is reported against the key of the item the CMS named in the
            // exception.
            context.Problem(detail: AccessControlListMapper.MapAccessDeniedToPublic(_contentReferenceMapper.MapToPublic(e.ContentLink)?.Key!, e), status: StatusCodes.Status403Forbidden);
            return;
        }
        catch (EPiServerException e)
        {
            context.Problem("InvalidOperation", e.Message);
            return;
        }

        // The copy gets a new GUID, which becomes the returned key when no representation is asked
        // for.
        var copiedContent = await _contentNodeLoader.GetNodeAsync(copiedReference, cancellationToken: cancellationToken);
        if (context.ReturnRepresentation)
        {
            context.Result = _nodeMapper.MapToPublic(copiedContent);
        }
        else
        {
            context.Key = ContentKey.FormatAsKey(copiedContent.ContentGuid);
        }
    }

    /// <summary>
    /// Builds the repository filter from the query; it returns false only when a locales option was
    /// given but none of its entries could be used.
    /// </summary>
    private static bool TryMapVersionFilter(ContentVersionListQueryContext context, ContentReference? contentLink, out VersionFilter filter)
    {
        // Deleted versions are always left out, and the total count is requested for paging.
        filter = new VersionFilter()
        {
            ContentLink = contentLink,
            SortColumn = VersionSortColumn.Changed,
            SortDirection = VersionSortDirection.Descending,
            ExcludeDeleted = true,
            IncludeTotalCount = true,
        };

        // The single locale option is applied first; a non-empty locales option below overrides
        // it.
        if (CultureInfoExtensions.TryGet(context.Locale, out var language))
        {
            filter.Languages = new[] { language };
        }

        // Continue with 'locales' option...
        if (context.Locales.Count > 0)
        {
            // An entry meaning all locales cancels the locale filtering from this option, keeping
            // any single-locale filter set above.
            if (!context.Locales.Any(ContentLocales.IsAll))
            {
                List<CultureInfo>? languages = null;
                foreach (var item in context.Locales)
                {
                    if (ContentLocales.IsNeutral(item))
                    {
                        (languages ??= new()).Add(CultureInfo.InvariantCulture);
                    }
                    else if (CultureInfoExtensions.TryGet(item, neutralCulture: true, out var lang))
                    {
                        (languages ??= new()).Add(lang);
                    }
                }

                // Entries that parse as neither neutral nor a culture are skipped; if all are
                // skipped, the caller gets an empty result rather than an unfiltered one.
                if (languages is null || languages.Count == 0)
                {
                    return false;
                }

                filter.Languages = languages;
            }
        }

        // Handle 'statuses' option...
        if (context.Statuses.Count > 0)
        {
            // Each public status maps to one internal status; the repository then matches any of
            // them.
            var statuses = new List<VersionStatus>();
            foreach (var status in context.Statuses)
            {
                statuses.Add(ContentVersionMapper.MapToInternal(status));
            }

            filter.Statuses = statuses;
        }

        return true;
    }

    /// <summary>
    /// Single-version content only gets the validation-skip flags, since version flags don't apply
    /// to it.
    /// </summary>
    private static SaveAction EvaluateSaveAction(bool isVersionable, SkipValidation skipValidation, SaveAction modifier)
    {
        var skipValidationAction = skipValidation.ToSaveAction();
        if (!isVersionable)
        {
            return skipValidationAction;
        }

        // Versionable content combines the caller's version modifier with a fixed set of flags and
        // the validation-skip flags, using bitwise OR.
        return modifier | (SaveAction)6 | skipValidationAction;
    }

    /// <summary>
    /// Builds the breadcrumb path from the nearest system root down to the item itself, then
    /// returns the requested page of it.
    /// </summary>
    public async Task ListPathAsync(ContentListQueryContext context, CancellationToken cancellationToken = default)
    {
        if (SystemContent.Restricted.Contains(context.Key))
        {
            context.Empty();
            return;
        }

        var internalContent = _contentLoader.GetContentVersion(context.Key);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }

        var resultSet = new List<ContentNode>();
        // The item itself comes first; each ancestor is placed in front of it, so the list ends
        // with the item.
        resultSet.Add(_nodeMapper.MapToPublic(internalContent)!);

        // Ancestors that can't be found are skipped rather than ending the walk.
        var ancestors = _ancestorReferenceLoader.GetAncestors(internalContent.ContentLink, AncestorLoaderRule.SkipMissing);
        foreach (var ancestorReference in ancestors)
        {
            // An ancestor loaded as null is taken to be one the caller can't access, and the whole
            // path becomes a 403.
            var ancestor = _contentLoader.GetContent(ancestorReference, true, true, true);
            if (ancestor is null)
            {
                context.Problem(detail: $"Unable to access content item with key '{_contentReferenceMapper.MapToPublic(ancestorReference)?.Key}'.", status: StatusCodes.Status403Forbidden);
                return;
            }

            // Asset folders are left out of the path.
            if (ancestor is ContentAssetFolder)
            {
                continue;
            }

            if (ancestor.IsDeleted)
            {
                // Return an empty set when any ancestor is deleted.
                context.Empty();
                return;
            }

            // Reaching a system content item ends the walk, so system roots and anything above
            // them are never part of the path.
            if (SystemContent.AllKeys.Contains(ContentKey.FormatAsKey(ancestor.ContentGuid)))
            {
                break;
            }

            resultSet.Insert(0, _nodeMapper.MapToPublic(ancestor)!);
        }

        context.Result = resultSet.SlicePage(context.Options);
    }

    /// <summary>
    /// Lists an item's children, filtered by content type and paged; a missing parent reports not
    /// found.
    /// </summary>
    public async Task ListItemsAsync(ContentListQueryContext context, CancellationToken cancellationToken = default)
    {
        var children = _contentLoader.GetChildren(context.Key, false, false);
        if (children is null)
        {
            context.NotFound();
            return;
        }

        // Filtering only applies when at least one content type is given; otherwise all children
        // are listed.
        if (context.ContentTypes.Any(x => !string.IsNullOrWhiteSpace(x)))
        {
            var idLookup = new HashSet<int>();
            var typeLookup = new HashSet<Type>();
            foreach (var contentType in context.ContentTypes.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                // A name that resolves to a base type matches any child whose original type
                // inherits from it, while other names match an exact content type ID.
                if (_epiContentTypeLoader.TryGetEpiContentTypeBaseType(contentType, out var type))
                {
                    typeLookup.Add(type);
                }
                else
                {
                    var epiContentType = _epiContentTypeLoader.GetContentType(contentType);
                    if (epiContentType is not null)
                    {
                        idLookup.Add(epiContentType.ID);
                    }
                }
            }

            // Unknown type names add nothing to either lookup, so a filter made only of unknown
            // names returns no children.
            children = children.Where(x => idLookup.Contains(x.ContentTypeID) || typeLookup.Any(t => t.IsAssignableFrom(x.GetOriginalType())));
        }

        var internalResult = children.ToList();
        // The list is materialised first so the total count for paging is known.
        context.Result = internalResult.SlicePage(context.Options.PageSize, context.Options.PageIndex, internalResult.Count)
            .Select(_nodeMapper.MapToPublic);
    }

    /// <summary>
    /// Lists the items in another item's asset folder by running ListItemsAsync on that folder.
    /// </summary>
    public async Task ListAssetsAsync(ContentListQueryContext context, CancellationToken cancellationToken = default)
    {
        var internalContent = _contentLoader.GetContentVersion(context.Key);
        if (internalContent == null)
        {
            context.NotFound();
            return;
        }

        // An item without an asset folder returns an empty list, not not found.
        var assetFolder = _contentAssetHelper.GetAssetFolder(internalContent.ContentLink);
        if (assetFolder is null)
        {
            context.Empty();
            return;
        }

        var assetFolderKey = ContentKey.FormatAsKey(assetFolder.ContentGuid);
        // Paging and type filters are carried over so the folder listing behaves like the original
        // query.
        var assetContext = new ContentListQueryContext()
        {
            Key = assetFolderKey,
            Options = context.Options,
            ContentTypes = context.ContentTypes,
        };

        await ListItemsAsync(assetContext, cancellationToken);

        // Copies not-found or problem outcomes from the inner listing back to the caller's
        // context.
        context.ApplyOutcomes(assetContext);
        context.Result = assetContext.Result;
    }

    /// <summary>
    /// The single write path for create, new version, patch and status change. It checks locale
    /// access and primary-locale publish order, writes any upload, validates, then saves. It
    /// returns the saved reference, or null once the reason is on the context.
    /// </summary>
    internal async Task<ContentReference?> SaveAsync(
        OperationContext context,
        IContent internalContent,
        SaveAction saveAction,
        string prefix = "",
        CancellationToken cancellationToken = default)
    {
        // Only a refusal stops here at once; a disabled-locale finding lets processing go on, so
        // the later problem check stops the save with all errors collected.
        if (!ValidateLocaleEditAccess(context, internalContent, out bool refused) && refused)
        {
            return null;
        }

        // Non-primary locales cannot be published while the primary locale, which holds the
        // locale-neutral properties, still has a pending publish.
        if (saveAction.Command() == SaveAction.Publish
            && !internalContent.IsMasterLanguage()
            && _contentRepository.Get<IContent>(internalContent.ContentGuid, LanguageSelector.MasterLanguage()) is IVersionable { IsPendingPublish: true })
        {
            // Only recorded, not returned, so that validation errors found later are reported
            // along with it.
            ReportFinding(context, $"The primary locale '{internalContent.MasterLanguage()}' that contains locale-neutral property information has not yet been published. The primary locale must be published before other locales can be published.");
        }

        // A direct file upload is only valid for media content; its bytes go to the blob the
        // mapping already assigned.
        if (context is IMediaUploadCommandContext { MediaStream: not null } mediaUploadContext)
        {
            if (internalContent is not IContentMedia content)
            {
                context.AddModelError("File upload is only supported for media content types.", "file");
                return null;
            }

            var extension = Path.GetExtension(mediaUploadContext.MediaName);
            Stream? stream = null;
            try
            {
                // Sanitising may refuse the file by throwing InvalidPropertyValueException, which
                // is reported on the file field as UnsupportedMediaContent.
                stream = _mediaFileValidator.Sanitize(extension, mediaUploadContext.MediaStream);
            }
            catch (InvalidPropertyValueException e)
            {
                context.AddError(e.Message, "file", errorType: "UnsupportedMediaContent");
                context.ProblemIfNone("UnsupportedMediaContent", e.Message, 400);
            }

            // The blob is only written when sanitising worked and no problem was recorded yet, so
            // a rejected request doesn't write a file.
            if (stream is not null && !context.HasProblems)
            {
                var mediaBlob = _blobFactory.GetBlob(content.BinaryData.ID);
                await mediaBlob.WriteAsync(stream, cancellationToken);
            }

            // The caller's upload stream is disposed once reading is done, whether or not anything
            // was written.
            await mediaUploadContext.MediaStream.DisposeAsync();
        }

        // Returns false only after a refusal, which has already set a 403 problem.
        if (!ValidateSaveConditions(context, internalContent, saveAction, prefix, false))
        {
            return null;
        }

        // When any problem was recorded earlier, the save is skipped; the problem becomes
        // InvalidModel with the first field error's message if a field error exists, otherwise
        // InvalidOperation.
        if (context.HasProblems)
        {
            var specificErrors = context.AllErrors.Where(e => e.Field is not null).ToList();
            context.ProblemIfNone(
                specificErrors.Count > 0 ? "InvalidModel" : "InvalidOperation",
                specificErrors.Count > 0 ? specificErrors[0].Detail : null);
            return null;
        }

        try
        {
            // The save action decides whether a new version is created, the current one is
            // overwritten, or the item is published.
            return _contentRepository.Save(internalContent, saveAction);
        }
        catch (ValidationException validationException)
        {
            // Validation is run again to find out which fields failed, because the exception
            // itself only carries a message.
            var hasSpecificErrors = ReportValidationErrors(context, internalContent, saveAction, prefix);
            context.Problem(hasSpecificErrors ? "InvalidModel" : "InvalidOperation", validationException.Message);
        }
        catch (NotSupportedException e) when (e.Message.StartsWith("Personalization is not supported for property of type ContentAreaItem", StringComparison.Ordinal))
        {
            // The property with personalised roles is looked up so that the error can name its
            // field; if none is found, the field name ends with "properties." alone.
            var personalizedContentAreaItemProperty = internalContent.Property.OfType<PropertyContentAreaItem>()
                .FirstOrDefault(p => p.Item.AllowedRoles?.Any() ?? false);
            context.AddError("Personalization is not supported for single content components. Use a list of content components for personalization.", prefix + "properties." + personalizedContentAreaItemProperty?.Name);
            context.Problem("InvalidModel", e.Message);
        }
        catch (InvalidPropertyValueException e)
        {
            context.AddModelError(e.Message, prefix + "properties." + e.PropertyName);
        }
        catch (EPiServerException e) when (e.Data.Keys.OfType<string>().Any(k => _transparentEPiServerExceptionKeys.Contains(k)))
        {
            // Only the AvailableSetting key ties the failure to the contentType field; the
            // IsContract key gives just the problem.
            if (e.Data.Contains("AvailableSetting"))
            {
                context.AddError(e.Message, "contentType", errorType: "InvalidOperation");
            }

            context.Problem("InvalidOperation", e.Message);
        }
        catch (InvalidOperationException e) when (e.Data.Contains("Variation"))
        {
            context.Problem("InvalidOperation", e.Message);
        }
        catch (AccessDeniedException e) when (ContentReference.IsNullOrEmpty(e.ContentLink))
        {
            // A denial without a content link carries its own message, since there is no item to
            // name.
            context.Problem(detail: e.Message, status: StatusCodes.Status403Forbidden);
        }
        catch (AccessDeniedException e)
        {
            // Other denials are reported against the key of the content being saved.
            context.Problem(detail: AccessControlListMapper.MapAccessDeniedToPublic(ContentKey.FormatAsKey(internalContent.ContentGuid), e), status: StatusCodes.Status403Forbidden);
        }

        // Every handled exception ends here, so callers always get null after a failed save.
        return null;
    }

    // Translates a property name, as reported by validation, into the public field path it applies to,
    // prefixed with the input's source (e.g. "initialVersion.").
    internal static (string Key, string Value) MapError(string internalName, string message, string prefix)
    {
        // Examples: with prefix "initialVersion.", "PageURLSegment" becomes
        // "initialVersion.RouteSegment", and "MainBody" becomes
        // "initialVersion.properties.MainBody". Binding names have their suffix replaced in place,
        // so "Hero.Binding.Language" becomes "Hero.initialVersion.binding.source". Composition
        // names take their path from CompositionMapper and have "block" replaced by "component" in
        // the message.
        return internalName switch
        {
            "RouteSegment" or "PageURLSegment" => (prefix + "RouteSegment", message),
            "PageExternalURL" => (prefix + "SimpleRoute", message),
            _ when internalName.EndsWith(BindingDefinitionSuffix, StringComparison.Ordinal) =>
                (internalName.Replace(BindingDefinitionSuffix, prefix + "binding.contentTypeBinding"), message),
            _ when internalName.EndsWith(BindableGuidSuffix, StringComparison.Ordinal) =>
                (internalName.Replace(BindableGuidSuffix, prefix + "binding.source"), message),
            _ when internalName.EndsWith(BindingGuidSuffix, StringComparison.Ordinal) =>
                (internalName.Replace(BindingGuidSuffix, prefix + "binding.source"), message),
            _ when internalName.EndsWith(BindableLanguageSuffix, StringComparison.Ordinal) =>
                (internalName.Replace(BindableLanguageSuffix, prefix + "binding.source"), message),
            _ when internalName.EndsWith(BindableSuffix, StringComparison.Ordinal) =>
                (internalName.Replace(BindableSuffix, prefix + "binding"), message),
            _ when internalName.StartsWith("Composition", StringComparison.Ordinal) =>
                (prefix + "composition" + CompositionMapper.MapCompositionPath(internalName), message.Replace("block", "component", StringComparison.Ordinal)),
            _ => (prefix + "properties." + internalName, message)
        };
    }

    /// <summary>
    /// Dry-run validation for the validate operations; it reports refusals as a 403 and otherwise
    /// adds the validation errors without saving.
    /// </summary>
    private bool ValidateOnly(
        OperationContext context, IContent internalContent, SaveAction saveAction, string prefix)
    {
        if (!ValidateLocaleEditAccess(context, internalContent, out bool refused) && refused)
        {
            return false;
        }

        return ValidateSaveConditions(context, internalContent, saveAction, prefix, dryRun: true);
    }

    /// <summary>
    /// Runs the checks that come before a save: content-type create rights, whether the type is
    /// allowed under its parent, and the rights needed for the status transition. It returns false
    /// only after a refusal, and in a dry run, or when problems already exist, also adds the full
    /// validation errors.
    /// </summary>
    private bool ValidateSaveConditions(
        OperationContext context,
        IContent internalContent,
        SaveAction saveAction,
        string prefix,
        bool dryRun)
    {
        var details = new List<ErrorDetail>();
        // The transition tells whether the item is new and which status the save would lead to,
        // and both of these decide the rights that are needed.
        var transition = _statusTransitionEvaluator.Evaluate(internalContent, saveAction);
        var isNewContent = transition.CurrentStatus == VersionStatus.NotCreated;
        // Parent and content types are only loaded for new items, because availability and create
        // rights only matter at creation.
        var parent = isNewContent ? _contentRepository.Get<IContent>(internalContent.ParentLink) : null;
        var contentType = isNewContent ? _contentTypeRepository.Load(internalContent.ContentTypeID) : null;
        var parentContentType = isNewContent ? _contentTypeRepository.Load(parent?.ContentTypeID ?? 0) : null;

        // If either content type couldn't be loaded, the create-rights and availability checks are
        // skipped.
        bool canValidateAvailability = contentType is not null && parentContentType is not null;
        if (canValidateAvailability && !ValidateContentTypeCreateAccess(context, contentType!))
        {
            return false;
        }

        // A type that isn't allowed under the parent is only a finding; outside a dry run it also
        // sets an InvalidOperation problem unless one exists.
        if (canValidateAvailability && !_contentTypeAvailabilityService.IsAllowed(parentContentType!.Name, contentType!.Name))
        {
            string detail = $"Content type '{contentType.Name}' is not allowed to be created under parent of content type '{parentContentType.Name}'.";
            details.Add(new ErrorDetail { Detail = detail, Field = "contentType", Code = "InvalidOperation" });

            if (!dryRun)
            {
                context.ProblemIfNone("InvalidOperation", detail);
            }
        }

        var requiredAccess = ResolveRequiredAccess(internalContent, transition, isNewContent);
        // An item not yet stored is checked against its parent's security, since it has no
        // security of its own yet.
        var authorizableContent = IsNewItem(internalContent) ? parent : internalContent;
        // A required access of NoAccess, as for publishing an unchanged folder, skips this check.
        if (requiredAccess != AccessLevel.NoAccess
            && authorizableContent is ISecurable securable
            && !securable.GetSecurityDescriptor().HasAccess(_principalAccessor.Principal, requiredAccess))
        {
            Refuse(context, AccessControlListMapper.MapAccessDeniedToPublic(
                ContentKey.FormatAsKey(internalContent.ContentGuid),
                new AccessDeniedException(string.Empty) { RequiredAccessLevel = requiredAccess }));
            return false;
        }

        // In a real save without earlier problems, validation is left to the repository save,
        // which throws when it fails.
        if (dryRun || context.HasProblems)
        {
            details.AddRange(CollectValidationErrors(
                internalContent, saveAction, transition, prefix, out _));
        }

        context.AddErrors(details);
        // True means the checks finished, not that they passed; any findings are now on the
        // context.
        return true; // Indicate we reached a result.
    }

    /// <summary>
    /// Content types without an access list allow anyone to create; otherwise the principal needs
    /// create access.
    /// </summary>
    private bool ValidateContentTypeCreateAccess(OperationContext context, ContentType contentType)
    {
        if (contentType.ACL is not null)
        {
            var principal = this._principalAccessor.Principal;
            if (contentType.ACL.QueryDistinctAccess(principal, AccessLevel.Create) == false)
            {
                Refuse(context, $"You do not have access rights to create content items of type '{contentType.Name}'.");
                return false;
            }
        }

        return true;
    }

    // Content-level rights required to apply the evaluated transition: create or edit rights,
    // plus publish rights when the version is to be published or scheduled for publishing.
    private static AccessLevel ResolveRequiredAccess(IContent content, StatusTransition transition, bool isNewContent)
    {
        // Both immediate and scheduled publishing count as publishing.
        bool isPublishing = transition.NextStatus is VersionStatus.Published or VersionStatus.DelayedPublish;
        if (!isPublishing)
        {
            return isNewContent ? AccessLevel.Create : AccessLevel.Edit;
        }

        // Folders need no publish right, so for them publishing needs only create or edit rights,
        // or none at all.
        var publishRight = content is ContentFolder ? AccessLevel.NoAccess : AccessLevel.Publish;
        if (isNewContent)
        {
            return AccessLevel.Create | publishRight;
        }

        // Example: publishing an existing version that wasn't changed needs only Publish, while
        // publishing one with changes needs Edit together with Publish.
        if (!IsModifiedItem(content))
        {
            return publishRight;
        }

        return AccessLevel.Edit | publishRight;
    }

    /// <summary>
    /// A missing link or an ID of zero means the item hasn't been stored yet.
    /// </summary>
    private static bool IsNewItem(IContent content) =>
        content.ContentLink == null || content.ContentLink.ID == 0;

    /// <summary>
    /// Content that doesn't track changes is always treated as modified.
    /// </summary>
    private static bool IsModifiedItem(IContent content) =>
        content is not IModifiedTrackable { IsModified: false };

    /// <summary>
    /// Runs the content validation service and keeps only error-severity results. Property errors
    /// are given a public field path through MapError, and the out flag tells whether any
    /// field-specific error was found.
    /// </summary>
    private List<ErrorDetail> CollectValidationErrors(
        IContent internalContent,
        SaveAction saveAction,
        StatusTransition transition,
        string prefix,
        out bool hasPropertyErrors)
    {
        var validationContext = new ContentSaveValidationContext(
            internalContent, saveAction, transition.CreateNewVersion);
        var validationErrors = _validationService.Validate(internalContent, validationContext);
        hasPropertyErrors = false;
        var details = new List<ErrorDetail>();
        // Warnings and information results are dropped, so they never block a request.
        foreach(var error in validationErrors.Where(e => e.Severity == ValidationErrorSeverity.Error))
        {
            if (string.IsNullOrEmpty(error.PropertyName))
            {
                details.Add(new ErrorDetail { Detail = error.ErrorMessage });
            }
            else
            {
                hasPropertyErrors = true;
                var (key, value) = MapError(error.PropertyName, error.ErrorMessage, prefix);
                details.Add(new ErrorDetail { Detail = value, Field = key });
            }
        }

        return details;
    }

    /// <summary>
    /// Used after a save has thrown a validation exception: it recomputes the transition, adds the
    /// detailed errors, and tells the caller whether any of them were field-specific.
    /// </summary>
    private bool ReportValidationErrors(OperationContext context, IContent internalContent, SaveAction saveAction, string prefix)
    {
        // The transition is evaluated again because this path doesn't have the one
        // ValidateSaveConditions computed.
        var transition = _statusTransitionEvaluator.Evaluate(internalContent, saveAction);
        var details = CollectValidationErrors(internalContent, saveAction, transition, prefix, out bool hasPropertyErrors);
        context.AddErrors(details);
        return hasPropertyErrors;
    }

    /// <summary>
    /// Builds the unsaved default item for a create. It resolves the parent and content type, maps
    /// the locale, assigns the GUID key, and checks locale and media-extension rules.
    /// </summary>
    private bool CreateNewInternalContent(OperationContext context, NewContent input, bool dryRun, [MaybeNullWhen(false)] out IContent internalContent)
    {
        if (!TryResolveParentForNewContent(context, input, dryRun, out var parentLink))
        {
            internalContent = null;
            return false;
        }

        // Hidden content types are treated as unknown.
        var contentType = _epiContentTypeLoader.GetContentType(input.ContentType);
        if (contentType is null || SystemContentTypes.Hidden.Contains(contentType.GUID))
        {
            var contentTypeErrorMessage = $"Unable to find a content type '{input.ContentType}'. Please ensure that the provided content type key matches an existing content type.";
            context.AddError(contentTypeErrorMessage, "contentType", errorType: "InvalidContentType");
            context.ProblemIfNone("InvalidContentType", contentTypeErrorMessage, 400);
            internalContent = null;
            return false;
        }

        // The locale mapper reports an unknown locale itself; a null result for a locale that was
        // given just ends creation here.
        var language = _versionMapper.MapLocaleToInternal(context, input.InitialVersion.Locale);
        if (language is null && !string.IsNullOrWhiteSpace(input.InitialVersion.Locale))
        {
            internalContent = null;
            return false;
        }

        try
        {
            // The default item comes from the parent, the type and the language, which is how a
            // new item gets its default property values.
            internalContent = _contentRepository.GetDefault<IContent>(parentLink, contentType.ID, language);
        }
        catch (EPiServerException e) when (e.Data.Contains("IsContract"))
        {
            context.Problem("InvalidOperation", e.Message);
            internalContent = null;
            return false;
        }

        // Keys must be GUIDs because the key becomes the item's ContentGuid.
        if (!ContentKey.TryParseToGuid(input.Key, out var contentGuid))
        {
            context.AddModelError("The current version only supports content key formatted as a GUID (UUID).", "key");
            return false;
        }

        internalContent.ContentGuid = contentGuid;
        // A localizable type needs a real culture; null or the invariant culture is refused.
        if (internalContent.IsLocalizable() && language.IsNullOrInvariant())
        {
            context.AddModelError("A locale must be provided when creating content of a localized content type.", "initialVersion.locale");
            return false;
        }

        // A type that can't return a locale refuses any culture except the invariant one.
        if (!internalContent.CanReturnLocale() && !language.IsNullOrInvariant())
        {
            context.AddModelError("A locale should not be provided when creating content of a non-localized content type.", "initialVersion.locale");
            return false;
        }

        var mediaUploadContext = context as IMediaUploadCommandContext;
        if (internalContent is IContentMedia && mediaUploadContext?.MediaName is { Length: > 0 } mediaName)
        {
            // Check whether media extension is supported for this content type.
            var extension = Path.GetExtension(mediaName).TrimStart('.');
            // Example: a media name "report.PDF" gives "PDF", which is matched without regard to
            // case; a type with no listed extensions accepts any file.
            if (contentType is { SupportedMediaExtensions.Length: > 0 } contentMediaType
                && !contentMediaType.SupportedMediaExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                ReportFinding(context, $"The file extension '{extension}' is not supported for content type '{input.ContentType}'.");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Finds the parent for a new item: the owner's asset folder when an owner is given, otherwise
    /// the container. It records why whenever it returns false.
    /// </summary>
    private bool TryResolveParentForNewContent(
        OperationContext context,
        NewContent input,
        bool dryRun,
        [MaybeNullWhen(false)] out ContentReference parentLink)
    {
        if (!string.IsNullOrEmpty(input.Owner))
        {
            // A real creation materialises the owner's missing asset folder; a preview must not
            // write, so there the presence of an asset-capable owner is probed read-only.
            var reserveOnly = dryRun || context.HasProblems;
            // A real create with no earlier problems may create the owner's asset folder;
            // otherwise the lookup doesn't create it.
            parentLink = _contentReferenceMapper.MapToInternalOwner(input.Owner, createAssetFolderIfMissing: !reserveOnly);
            if (ContentReference.IsNullOrEmpty(parentLink))
            {
                // In a real create that already has problems, an existing owner without a folder
                // is not an error of its own, so it returns without adding another.
                if (!dryRun && reserveOnly && !ContentReference.IsNullOrEmpty(_contentReferenceMapper.MapToInternal(input.Owner, false, true)))
                {
                    return false;
                }

                // In a dry run, an existing owner without an asset folder can't be validated
                // against it, so the request gets a specific problem.
                if (dryRun && !ContentReference.IsNullOrEmpty(_contentReferenceMapper.MapToInternal(input.Owner, false, true)))
                {
                    context.Problem("InvalidOperation", $"Content item with key '{input.Owner}' does not have an asset folder yet. It is created by the first asset added to the item, so a new asset for it cannot be validated before then.");
                    return false;
                }

                // Reached when the owner can't be found at all, or can't have assets.
                context.AddModelError($"Content item with key '{input.Owner}' doesn't support assets.", "owner");
                return false;
            }
        }
        else
        {
            // A missing container maps from an empty key and gives the not-found error below.
            parentLink = _contentReferenceMapper.MapToInternal(input.Container ?? string.Empty);
            if (ContentReference.IsNullOrEmpty(parentLink))
            {
                context.AddModelError($"Unable to find a content item with the key '{input.Container}'.", "container");
                return false;
            }

            // A container that resolves but can't be loaded is reported the same way as one that
            // doesn't exist.
            if (_contentLoader.GetContent(parentLink, false, false, false, AccessLevel.NoAccess) is null)
            {
                context.AddModelError($"Unable to find a content item with the key '{input.Container}'.", "container");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Moves a version to a requested status, checking the allowed transitions and approval rules
    /// first. Re-posting the current status is accepted without any change.
    /// </summary>
    public async Task UpdateStatusAsync(
        ContentUpdateStatusCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        // Publishing or scheduling requires publish rights; other transitions require edit rights.
        var requiredAccess = context.Status is PublicVersionStatus.Published or PublicVersionStatus.Scheduled
            ? AccessLevel.Publish
            : AccessLevel.Edit;
        // The needed access level is passed to the loader, so a caller without it gets not found
        // rather than a 403.
        var internalContent = _contentLoader.GetContentVersion(context.Key, context.Version, "", false, true, throwWhenRestricted: false, requiredAccess: requiredAccess);
        if (internalContent is null)
        {
            context.NotFound();
            return;
        }

        // The lookup includes deleted items so that they can be reported as Deleted.
        if (internalContent.IsDeleted)
        {
            context.Deleted();
            return;
        }

        if (!internalContent.IsVersionable())
        {
            context.Problem("InvalidOperation", $"Unable to transition the status for content with key '{context.Key}'. This content is an instance of a content type that does not support status transitions.");
            return;
        }

        context.Existing = _versionMapper.MapToPublic(internalContent);
        if (!context.CheckPrecondition())
        {
            return;
        }

        var currentStatus = context.Existing.Status;
        var targetStatus = context.Status;
        if (currentStatus == targetStatus)
        {
            // Re-posting the current status succeeds without a change; a scheduled version
            // may only be re-posted with its current scheduled date.
            if (targetStatus == PublicVersionStatus.Scheduled)
            {
                // Example: re-posting Scheduled with the same date succeeds unchanged, while a
                // different date is refused, so a scheduled version can't be rescheduled this way.
                var requestedDate = context.DelayPublishUntil;
                var currentDate = context.Existing.DelayPublishUntil;
                if (requestedDate != currentDate)
                {
                    context.Problem("InvalidOperation", $"Unable to reschedule version '{context.Version}' of content item '{context.Key}'. The version is already scheduled.");
                    return;
                }
            }

            if (context.ReturnRepresentation)
            {
                // Return the version only when the caller may read it.
                if (_contentAccessEvaluator.HasAccess(internalContent, null, AccessLevel.Read))
                {
                    context.Result = context.Existing;
                }
                else
                {
                    context.Result = null;
                    // Without read access, the response falls back to a minimal one instead of
                    // returning the version.
                    context.Prefer?.Return = ReturnPreference.Minimal;
                }
            }

            return;
        }

        // The transitions allowed depend on the item and its current public status.
        var allowedTransitions = await _updateStatusTransitionEvaluator.GetAllowedTransitionsAsync(
            internalContent.ContentLink, currentStatus);
        // No allowed transitions at all is reported separately from a target that isn't allowed.
        if (allowedTransitions.Count == 0)
        {
            context.Problem("InvalidOperation", $"Unable to transition version '{context.Version}' of content item '{context.Key}' from status '{currentStatus}'. No transitions are allowed from this status.");
            return;
        }

        // The first transition whose status matches the target decides the approval and comment
        // rules below.
        var transition = allowedTransitions.FirstOrDefault(t => t.Status == targetStatus);
        if (transition is null)
        {
            context.Problem("InvalidOperation", $"Unable to transition version '{context.Version}' of content item '{context.Key}' from status '{currentStatus}' to '{targetStatus}'. Allowed transitions are: {string.Join(", ", allowedTransitions.Select(t => t.Status))}.");
            return;
        }

        if (transition.RequiresApproval)
        {
            // A ready version that requires approval goes into review instead; any other
            // approval-gated target requires the caller to force publish.
            if (targetStatus == PublicVersionStatus.Ready)
            {
                // The target is changed, so the comment check, the save action and the comment
                // posting below all work with InReview.
                targetStatus = PublicVersionStatus.InReview;
            }
            else if (!context.ForcePublish)
            {
                context.Problem("InvalidOperation", $"Transitioning version '{context.Version}' of content item '{context.Key}' to status '{targetStatus}' requires approval.");
                return;
            }

            // When the approval's definition requires a comment to request a review, validate the
            // provided comment now. The transition is blocked until a comment is provided while
            // leaving the content in its current state.
            if (targetStatus == PublicVersionStatus.InReview && transition.RequiresComment
                && string.IsNullOrWhiteSpace(context.Comment))
            {
                context.Problem("InvalidOperation", $"The approval definition requires a comment to transition version '{context.Version}' of content item '{context.Key}' to status '{targetStatus}'.");
                return;
            }
        }

        // The save works on a clone so that the loaded version stays unchanged if the save fails.
        var updatedContent = internalContent.CreateWritableClone();

        // Persist the requested scheduled-publish date on the version before saving.
        if (targetStatus == PublicVersionStatus.Scheduled
            && updatedContent is IVersionable versionableScheduled)
        {
            // The requested date is stored as UTC on StartPublish, the field the scheduled save
            // uses.
            versionableScheduled.StartPublish = context.DelayPublishUntil!.Value.UtcDateTime;
        }

        // Status changes apply to the current version.
        var saveAction = _updateStatusTransitionEvaluator.MapToSaveAction(targetStatus)
            | SaveAction.ForceCurrentVersion;

        // Force publishing adds fixed extra save flags, but only callers allowed to bypass
        // approval may use it.
        if (context.ForcePublish)
        {
            saveAction |= (SaveAction)3584;

            // The rights check comes after the flags are added but before any save, so a refused
            // caller never reaches SaveAsync.
            if (!_updateStatusTransitionEvaluator.AllowedToBypassApproval(internalContent, _principalAccessor.Principal))
            {
                context.Problem(detail: $"Access was denied to force publish version '{context.Version}' of content item '{context.Key}'. Operation requires 'admin' access.", status: StatusCodes.Status403Forbidden);
                return;
            }
        }

        // SaveAsync still does the locale, rights and validation checks for the target status.
        var saveResult = await SaveAsync(context, updatedContent, saveAction, cancellationToken: cancellationToken);
        if (saveResult is null)
        {
            return;
        }

        // The review comment is only added after the save, once the approval created by moving
        // into review exists.
        if (targetStatus == PublicVersionStatus.InReview && !string.IsNullOrWhiteSpace(context.Comment))
        {
            var approval = await _approvalRepository.GetAsync(internalContent.ContentLink);
            if (approval is not null)
            {
                await _approvalEngine.CommentAsync(approval.ID, _principalAccessor.Principal?.Identity?.Name ?? string.Empty, -1, context.Comment);
            }
        }

        if (context.ReturnRepresentation)
        {
            // Reloaded so that the response shows the status and dates after the save.
            var reloaded = _contentLoader.GetContentVersion(context.Key, context.Version, "", false, false, false, false, false, false, false);
            if (reloaded is not null)
            {
                context.Result = _versionMapper.MapToPublic(reloaded);
            }
            else
            {
                // If the reloaded version can't be read, the response falls back to a minimal one.
                context.Prefer?.Return = ReturnPreference.Minimal;
            }
        }
    }

    /// <summary>
    /// Approves or rejects the active approval step of a version that is in review, with an
    /// optional forced decision by an administrator.
    /// </summary>
    public async Task ApprovalDecisionAsync(ContentApprovalDecisionCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        // Deleted items are included in the lookup so they can be reported as Deleted.
        var internalContent = _contentLoader.GetContentVersion(context.Key, context.Version, "", false, true, false, false, false, false);
        if (internalContent is null)
        {
            context.NotFound();
            return;
        }

        if (internalContent.IsDeleted)
        {
            context.Deleted();
            return;
        }

        context.Existing = _versionMapper.MapToPublic(internalContent);
        if (!context.CheckPrecondition())
        {
            return;
        }

        var currentStatus = context.Existing.Status;
        // Decisions only apply to versions in review; the message names the decision, for example
        // "approve".
        if (currentStatus != PublicVersionStatus.InReview)
        {
            context.Problem("InvalidOperation", $"Unable to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. The version must be in 'inReview' status but is currently '{currentStatus}'.");
            return;
        }

        // The approval is looked up by the item's content link; a version in review without an
        // active approval is an InvalidOperation problem.
        var approval = await _approvalRepository.GetAsync(internalContent.ContentLink);
        if (approval is null)
        {
            context.Problem("InvalidOperation", $"Unable to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. No active approval was found.");
            return;
        }

        // A forced decision needs the right to bypass approval; the check happens before the
        // engine is called.
        if (context.Force && !_updateStatusTransitionEvaluator.AllowedToBypassApproval(internalContent, _principalAccessor.Principal))
        {
            context.Problem(detail: $"Access was denied to force {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. Operation requires 'admin' access.", status: StatusCodes.Status403Forbidden);
            return;
        }

        // The decision is made for the active step; a forced decision uses the admin scope rather
        // than the reviewer scope.
        var scope = context.Force ? ApprovalDecisionScope.ByAdmin : ApprovalDecisionScope.ByReviewer;
        var username = _principalAccessor.CurrentName();
        try
        {
            if (context.Decision == ApprovalDecisionType.Approve)
            {
                await _approvalEngine.ApproveAsync(approval.ID, username, approval.ActiveStepIndex, scope, context.Comment);
            }
            else
            {
                await _approvalEngine.RejectAsync(approval.ID, username, approval.ActiveStepIndex, scope, context.Comment);
            }
        }
        catch (ApprovalReviewerStepException ex)
        {
            // If the exception carries no step name, a one-based label is used: an active step
            // index of 0 gives "Step 1".
            var stepName = string.IsNullOrEmpty(ex.StepName) ? $"Step {approval.ActiveStepIndex + 1}" : ex.StepName;
            context.Problem(detail: $"Access was denied to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. The current user is not a reviewer for the active step '{stepName}' of this approval.", status: StatusCodes.Status403Forbidden);
            return;
        }
        catch (ApprovalMissingCommentException)
        {
            context.Problem("InvalidOperation", $"The approval definition requires a comment to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'.");
            return;
        }
        catch (ApprovalReviewerSelfApproveException)
        {
            context.Problem(detail: $"Access was denied to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. The user that started the approval is not allowed to {context.Decision.ToString().ToLowerInvariant()} it.", status: StatusCodes.Status403Forbidden);
            return;
        }
        catch (ApprovalStepIndexException ex)
        {
            var stepName = string.IsNullOrEmpty(ex.StepName) ? $"Step {approval.ActiveStepIndex + 1}" : ex.StepName;
            context.Problem("InvalidOperation", $"Unable to {context.Decision.ToString().ToLowerInvariant()} version '{context.Version}' of content item '{context.Key}'. The step index is not valid for the current approval state. The active step is '{stepName}'.");
            return;
        }
        catch (ApprovalRejectionException)
        {
            // This rejection failure is reported as the approval having already been approved.
            context.Problem("InvalidOperation", $"Unable to reject version '{context.Version}' of content item '{context.Key}'. The approval has already been approved.");
            return;
        }
        catch (MissingApprovalException)
        {
            context.Problem("NotFound", $"Unable to find an active approval for version '{context.Version}' of content item '{context.Key}'.", 404);
            return;
        }

        // Reads the version again after the decision, so the result shows the status the approval
        // engine set.
        if (context.ReturnRepresentation)
        {
            context.Result = await GetVersionAsync(context.Key, context.Version, cancellationToken);
        }
    }
}
