/*
 * Runs the blueprint API operations against the CMS blueprint repository. Reads map stored
 * blueprints to public contracts through BlueprintMapper. Create and patch run checks on a command
 * context, map the public model back into an internal blueprint inside a BlueprintMappingContext,
 * and save it. Each failure is recorded on the context and followed by an early return, so a step
 * runs only after the earlier ones pass. When the caller asks for a representation, the saved
 * blueprint is read back through GetAsync.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ContentTypes;
using Dalnonix.Cms.Service.V1.Models;
using ContentType = Dalnonix.Cms.Contracts.V1.Content.ContentType;
using CompositionBehavior = Dalnonix.Cms.Contracts.V1.Content.CompositionBehavior;

namespace Dalnonix.Cms.Service.V1.Content.Blueprints
{
    internal class DefaultBlueprintFacade : IBlueprintFacade
    {
        private readonly IBlueprintRepository _blueprintRepository;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private readonly ContentRootService _contentRootService;
        private readonly IContentTypeFacade _contentTypeFacade;
        private readonly BlueprintMapper _mapper;
        private readonly ModelValidator _modelValidator;

        public DefaultBlueprintFacade(IBlueprintRepository blueprintRepository,
            ILanguageBranchRepository languageBranchRepository,
            ContentRootService contentRootService,
            IContentTypeFacade contentTypeFacade,
            BlueprintMapper mapper)
        {
            _blueprintRepository = blueprintRepository;
            _languageBranchRepository = languageBranchRepository;
            _contentRootService = contentRootService;
            _contentTypeFacade = contentTypeFacade;
            _mapper = mapper;
            // Built once per facade instance and reused by every CreateAsync call.
            _modelValidator = new ModelValidator([typeof(IDictionary<string, Contracts.V1.Content.PropertyData>)]);
        }
        /// <summary>
        /// Resolved on first use and cached in the field below; only MapAccessDeniedMessage reads
        /// it, so the lookup happens only after a save was denied.
        /// </summary>
        private EPiServer.Core.ContentReference BlueprintRoot => _blueprintRoot ??= _contentRootService.Get("Blueprints");
        private EPiServer.Core.ContentReference? _blueprintRoot;

        /// <inheritdoc/>
        public async Task<Contracts.V1.Content.Blueprint?> GetAsync(string key, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            // A key that does not parse as a GUID is treated as missing, so a malformed key yields
            // null rather than an error.
            var blueprint = Contracts.V1.Content.ContentKey.TryParseToGuid(key, out var guid)
                ? await _blueprintRepository.GetAsync(guid, cancellationToken)
                : null;
            return blueprint != null ? _mapper.MapToPublic(blueprint) : null;
        }

        /// <inheritdoc/>
        public async Task<IPagedEnumerable<Contracts.V1.Content.Blueprint>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(options, nameof(options));
            options.ThrowIfNullOrInvalid(nameof(options));

            // The repository call takes no paging arguments, so paging is applied afterwards by
            // SlicePage over the full mapped sequence.
            return (await _blueprintRepository.ListAsync(cancellationToken))
                .Select(_mapper.MapToPublic)
                .SlicePage(options);
        }

        /// <inheritdoc/>
        public async Task CreateAsync(CreateCommandContext<Contracts.V1.Content.Blueprint> context, CancellationToken cancellationToken = default)
        {
            // key keeps the caller's original value, so a generated key still counts as empty in
            // the duplicate check below.
            var key = context.Input.Key;
            if (string.IsNullOrEmpty(key))
            {
                context.Input.Key = Contracts.V1.Content.ContentKey.New();
            }
            else if (SystemContent.Hidden.Contains(key))
            {
                context.Problem("InvalidModel", $"The provided key '{key}' is reserved for system use.");
                return;
            }
            if (!_modelValidator.TryValidateModel(context.Input, out var errorDetails))
            {
                context.AddErrors(errorDetails);
                context.InvalidModel();
                return;
            }
            // Only caller-supplied keys are checked for a conflict; GetAsync returns null for keys
            // that are not GUIDs, so such keys never conflict here.
            if (!string.IsNullOrEmpty(key)
                && (await GetAsync(key, cancellationToken) != null))
            {
                context.ConflictingResource($"A blueprint with the key '{key}' already exists.");
                return;
            }
            var contentType = await _contentTypeFacade.GetAsync(context.Input.ContentType, cancellationToken);
            if (contentType == null)
            {
                context.Problem("InvalidContentType", $"Unable to find a content type '{context.Input.ContentType}'. Please ensure that the provided content type key matches an existing content type.");
                return;
            }
            if (!IsBlueprintAllowed(contentType))
            {
                context.AddModelError("Blueprints are only supported to be created from section or section enabled based content types.", "contentType");
                return;
            }

            // New blueprints are mapped in the language of the first enabled language branch.
            var mappingContext =
                new BlueprintMappingContext(context) { Public = context.Input, Locale = _languageBranchRepository.LoadFirstEnabledBranch().LanguageID };

            // A false result stops the create before anything is saved.
            if (!await _mapper.MapToInternalAsync(mappingContext))
            {
                return;
            }
            try
            {
                await _blueprintRepository.SaveAsync(mappingContext.Internal, cancellationToken);
            }
            catch (AccessDeniedException ex)
            {
                context.Problem(null, MapAccessDeniedMessage(ex, context), 403);
                return;
            }

            // The result is read back through GetAsync, so it shows the stored blueprint as mapped
            // to the public contract rather than the raw input.
            if (context.ReturnRepresentation)
            {
                context.Result = await GetAsync(context.Input.Key, cancellationToken);
            }
        }

        /// <inheritdoc/>
        public async Task PatchAsync(PatchCommandContext<Contracts.V1.Content.Blueprint> context, CancellationToken cancellationToken = default)
        {
            // Existing holds the public form, so the precondition check, the patch and
            // ExtendedPatchValidation can compare against it.
            context.Existing = await GetAsync(context.Key, cancellationToken);
            if (context.Existing == null)
            {
                context.NotFound();
                return;
            }
            // The precondition is checked against Existing before the patch is applied, and the
            // patched model is validated before any repository write.
            if (!context.CheckPrecondition()) return;
            context.ApplyPatch();
            if (!context.ValidateModel()) return;

            if (!Contracts.V1.Content.ContentKey.TryParseToGuid(context.Key, out var guid))
            {
                context.NotFound();
                return;
            }
            // The internal form is loaded again for mapping; a writable clone is mapped into
            // instead of the loaded instance, and the stored content's locale is kept.
            var blueprint = await _blueprintRepository.GetAsync(guid, cancellationToken);
            var mappingContext =
                new BlueprintMappingContext(context) { Public = context.Patched, Internal = blueprint!.CreateWritableClone(), Locale = blueprint.Content.Locale() };
            if (!await _mapper.MapToInternalAsync(mappingContext))
            {
                return;
            }
            await _blueprintRepository.SaveAsync(mappingContext.Internal, cancellationToken);

            if (context.ReturnRepresentation)
            {
                context.Result = await GetAsync(context.Key, cancellationToken);
            }
        }

        /// <inheritdoc/>
        public void ExtendedPatchValidation(PatchCommandContext<Contracts.V1.Content.Blueprint> context)
        {
            // Content type may not change through a patch; the comparison ignores case, so "Hero"
            // and "hero" count as equal, and null on both sides also passes.
            if (!string.Equals(context.Existing?.ContentType, context.Patched?.ContentType, StringComparison.OrdinalIgnoreCase))
            {
                context.AddNotModifiableError("contentType", "InvalidOperation");
            }
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(DeleteCommandContext<Contracts.V1.Content.Blueprint> context, CancellationToken cancellationToken = default)
        {
            // Result is filled before the delete, so the caller gets the deleted blueprint's
            // representation.
            context.Result = await GetAsync(context.Key, cancellationToken);
            if (context.Result == null)
            {
                context.NotFound();
                return;
            }
            if (!context.CheckPrecondition()) return;
            // The key already parsed inside GetAsync, so this holds whenever a blueprint was
            // found.
            if (Contracts.V1.Content.ContentKey.TryParseToGuid(context.Key, out var guid))
            {
                await _blueprintRepository.DeleteAsync(guid, cancellationToken);
            }
        }

        /// <summary>
        /// Section and Experience types always qualify; a Component qualifies only with the
        /// SectionEnabled composition behavior, so a plain Component is rejected.
        /// </summary>
        private static bool IsBlueprintAllowed(ContentType contentType) =>
            contentType.BaseType == ContentBaseType.Section
            || contentType.BaseType == ContentBaseType.Experience
            || (contentType.BaseType == ContentBaseType.Component
                && contentType.CompositionBehaviors.Contains(CompositionBehavior.SectionEnabled));
        /// <summary>
        /// Rewrites known repository messages by prefix. A content-type denial names the requested
        /// blueprint type, and a denial on the blueprint root's ID becomes a general message. Any
        /// other text is returned unchanged.
        /// </summary>
        private string MapAccessDeniedMessage(AccessDeniedException ex, CreateCommandContext<Contracts.V1.Content.Blueprint> context)
        {
            if (ex.Message.StartsWith("You do not have access rights to create content items of type", StringComparison.InvariantCulture))
            {
                return $"You do not have access rights to create blueprints of type '{context.Input.ContentType}'.";
            }
            if (ex.Message.StartsWith($"Access was denied to content {BlueprintRoot.ID}.", StringComparison.InvariantCulture))
            {
                return "You do not have access rights to create blueprints.";
            }
            return ex.Message;
        }
    }
}
