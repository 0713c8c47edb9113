/*
 * Converts blueprints between the public contract and EPiServer's Blueprint, handing the
 * blueprint's content to ContentVersionMapper so the normal content-version rules apply to it.
 * MapToInternalAsync wraps the public properties and composition in a ContentVersion, creates
 * fresh default content under a fixed container when there is no existing blueprint, lets the item
 * mapper fill it, validates the composition, and only then builds a new Blueprint. Failures are
 * recorded on the mapping context through HasProblems and model errors rather than thrown. Each
 * stage stops as soon as problems appear. MapToPublic goes the other way and blanks every
 * composition node id.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Validation;
using EPiServer.VisualBuilder.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.Blueprints
{
    internal sealed class BlueprintMapper
    {
        private readonly IContentRepository _contentRepository;
        private readonly ContentTypeMapper _contentTypeMapper;
        private readonly ContentReferenceMapper _contentReferenceMapper;
        /// <summary>
        /// Does the real mapping of properties, composition and locale; both directions of this
        /// class delegate to it.
        /// </summary>
        private readonly ContentVersionMapper _itemMapper;
        private readonly ICompositionValidator _compositionValidator;

        public BlueprintMapper(IContentRepository contentRepository,
            ContentTypeMapper contentTypeMapper,
            ContentReferenceMapper contentReferenceMapper,
            ContentVersionMapper itemMapper,
            ICompositionValidator compositionValidator)
        {
            _contentRepository = contentRepository;
            _contentTypeMapper = contentTypeMapper;
            _contentReferenceMapper = contentReferenceMapper;
            _itemMapper = itemMapper;
            _compositionValidator = compositionValidator;
        }

        public async Task<bool> MapToInternalAsync(BlueprintMappingContext context)
        {
            // The blueprint's properties and composition are packed into a ContentVersion so the
            // item mapper can treat them like a normal content version. Container is the same
            // fixed key that CreateNewInternalContent uses for new content, and
            // AllowSystemContainer lets it be accepted. Internal is null when creating and holds
            // the existing blueprint's content when updating.
            var mappingContext = new ContentVersionMappingContext(context, string.Empty)
            {
                ContentType = context.Public.ContentType,
                Container = SystemContent.Blueprints,
                AllowSystemContainer = true,
                Public = new Dalnonix.Cms.Contracts.V1.Content.ContentVersion
                {
                    ContentType = context.Public.ContentType,
                    Key = context.Public.Key,
                    Locale = context.Locale,
                    DisplayName = context.Public.DisplayName,
                    Properties = context.Public.Content.Properties,
                    Composition = context.Public.Content.Composition,
                },
                Internal = context.Internal?.Content,
            };

            // No existing content means this is a create. A false result means problems are
            // already recorded on the context.
            if (mappingContext.Internal == null)
            {
                if (!CreateNewInternalContent(context, out var newInternalContent))
                    return false;

                mappingContext.Internal = newInternalContent;
            }

            // Maps onto mappingContext.Internal in place; false stops here with errors already
            // recorded.
            if (!await _itemMapper.MapToInternalAsync(mappingContext))
                return false;

            // Composition is validated only when mapping produced no problems and a composition
            // was supplied, so half-mapped content is never validated.
            if (!context.HasProblems && mappingContext.Public.Composition != null)
                ValidateComposition(mappingContext);

            // Any validation error returns before assignment, so on failure context.Internal keeps
            // its previous value.
            if (context.HasProblems)
                return false;

            // ID comes from ContentGuid, which for new content is the parsed public key, so the
            // blueprint's ID matches the key the caller sent.
            context.Internal = new EPiServer.DataAbstraction.Blueprint
            {
                Content = mappingContext.Internal,
                ID = mappingContext.Internal.ContentGuid,
                DisplayName = context.Public.DisplayName,
            };

            return true;
        }

        /// <summary>
        /// Skipped entirely when the Create skip flag is set. Otherwise only results at Error
        /// severity or above are reported, and lower severities are dropped.
        /// </summary>
        private void ValidateComposition(ContentVersionMappingContext context)
        {
            if (context.SkipValidation.HasFlag(SkipValidation.Create))
                return;

            var errors = _compositionValidator
                .ValidateComposition(context.Internal!, new ContentSaveValidationContext(context.Internal, context.SkipValidation.ToSaveAction()))
                .Where(e => e.Severity >= ValidationErrorSeverity.Error);

            foreach (var error in errors)
            {
                // Every case-sensitive "block" in the message becomes "component" (for example
                // "Invalid block" becomes "Invalid component"). The validator's property name is
                // translated to a public path and appended after the member path of "composition".
                context.AddModelError(error.ErrorMessage.Replace("block", "component"), context.GetMemberPath("composition") + Dalnonix.Cms.Service.V1.Content.ModelMapping.CompositionMapper.MapCompositionPath(error.PropertyName));
            }
        }

        public Dalnonix.Cms.Contracts.V1.Content.Blueprint MapToPublic(EPiServer.DataAbstraction.Blueprint internalBlueprint)
        {
            // The blueprint ID is passed as the key source for the public version.
            var contentVersion = _itemMapper.MapToPublic(internalBlueprint.Content, internalBlueprint.ID);

            // No creation metadata is exposed here: Created is always DateTimeOffset.MinValue and
            // CreatedBy is always empty.
            var blueprint = new Dalnonix.Cms.Contracts.V1.Content.Blueprint
            {
                Key = contentVersion.Key,
                DisplayName = contentVersion.DisplayName,
                ContentType = contentVersion.ContentType,

                Created = DateTimeOffset.MinValue,
                CreatedBy = string.Empty,

                LastModified = contentVersion.LastModified,
                LastModifiedBy = contentVersion.LastModifiedBy,
            };
            blueprint.Content = new BlueprintData(contentVersion)
            {
                Composition = contentVersion.Composition,
            };
            // Runs after Composition is assigned, so the returned tree has an empty id on every
            // node.
            ResetIds(blueprint.Content.Composition);

            return blueprint;
        }

        /// <summary>
        /// Recursive depth-first walk that tolerates a null node or null Nodes. Recursion depth
        /// equals the tree's depth.
        /// </summary>
        private static void ResetIds(CompositionNode? composition)
        {
            if (composition != null)
            {
                composition.Id = string.Empty;
                if (composition.Nodes != null)
                {
                    foreach (var child in composition.Nodes)
                    {
                        ResetIds(child);
                    }
                }
            }
        }

        private bool CreateNewInternalContent(BlueprintMappingContext context, [MaybeNullWhen(false)] out IContent internalContent)
        {
            // All three mappings may record problems. They are checked together below so every
            // error is reported at once.
            var typeId = _contentTypeMapper.MapToInternal(context.Public.ContentType);
            var parentId = _contentReferenceMapper.MapToInternal(SystemContent.Blueprints, allowHiddenContent: true, validateAccessRights: false);
            var locale = _itemMapper.MapLocaleToInternal(context, context.Locale!);

            if (context.HasProblems)
            {
                internalContent = default;
                return false;
            }

            // GetDefault builds an unsaved instance of the type under the parent in the given
            // locale.
            internalContent = _contentRepository.GetDefault<IContent>(parentId, typeId, locale);

            // The key must parse to a GUID. On failure an error is added on "key" and false is
            // returned, and the caller ignores the already-created instance.
            if (!ContentKey.TryParseToGuid(context.Public.Key, out var guid))
            {
                context.AddModelError($"The current version only supports content key formatted as a UUID.", "key");
                return false;
            }
            internalContent.ContentGuid = guid;

            return true;
        }
    }
}
