/*
 * Serves the content type API by turning public content type models into EPiServer content types
 * and back, and by saving the property settings, validation settings and availability rules that
 * go with each type. Reads load from the content type repository and map the result to the public
 * model. Creates, patches and imports all run the same checks: keys, base type, read-only and
 * typed-model types, reserved property names and property settings. Only when every check passes
 * is the content type saved. After that save succeeds, settings containers, validation settings
 * and availability are written, because these steps depend on the property definitions the mapping
 * produced. Delete turns repository dependency exceptions into conflict responses.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Framework;
using EPiServer.Security;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using ContentType = Dalnonix.Cms.Contracts.V1.Content.ContentType;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes
{
    internal sealed class DefaultContentTypeFacade : IContentTypeFacade
    {
        /// <summary>
        /// Keys that are empty or longer than this are never looked up: the get path returns no
        /// result without calling the repository.
        /// </summary>
        private const int KeyMaxLength = 255;

        /// <summary>
        /// Source of truth for content types; used for lookups by key, listing, saving single types
        /// and batches, and deleting.
        /// </summary>
        private readonly IContentTypeRepository _epiRepository;
        private readonly ContentTypeMapper _contentTypeMapper;
        private readonly ContentBaseTypeMapper _contentBaseTypeMapper;
        private readonly ValidationSettingsMapper _validationSettingsMapper;
        private readonly IPropertyValidationSettingsRepository _propertyValidationSettingsRepository;
        private readonly ContentTypeAvailabilityService _availabilityService;
        private readonly IAvailableSettingsRepository _availableSettingsRepository;
        private readonly IPrincipalAccessor _principalAccessor;
        private readonly ContextCache _contextCache;
        private readonly EPiServer.Core.PropertySettings.IPropertySettingsRepository _propertySettingsRepository;
        private readonly IPropertyValidationSettingsValidator _propertyValidationSettingsValidator;

        /// <summary>
        /// Used with the base resolver to find the CLR model for a base type, whose system-marked
        /// properties become reserved names.
        /// </summary>
        private readonly IContentTypeModelRepository _contentTypeModelRepository;
        private readonly IContentTypeBaseResolver _contentTypeBaseResolver;

        /// <summary>
        /// Renames internal member names in validation errors to public ones by case-insensitive
        /// prefix, e.g. an error on "PropertyDefinitions[0].Name" is reported as
        /// "properties[0].Name".
        /// </summary>
        private readonly Dictionary<string, string> _internalToPublicPropertyNameMappings = new(StringComparer.OrdinalIgnoreCase)
        {
            { "Block", "Component" },
            { "Base", "BaseType" },
            { "PropertyDefinitions", "properties" }
        };

        /// <summary>
        /// Throws ArgumentNullException for any of the first ten dependencies; the last three are
        /// stored as passed.
        /// </summary>
        public DefaultContentTypeFacade(
            IContentTypeRepository epiRepository,
            ContentTypeMapper contentTypeMapper,
            ContentBaseTypeMapper contentBaseTypeMapper,
            ValidationSettingsMapper validationSettingsMapper,
            IPropertyValidationSettingsRepository propertyValidationSettingsRepository,
            ContentTypeAvailabilityService availabilityService,
            IAvailableSettingsRepository availableSettingsRepository,
            IPrincipalAccessor principalAccessor,
            ContextCache contextCache,
            EPiServer.Core.PropertySettings.IPropertySettingsRepository propertySettingsRepository,
            IPropertyValidationSettingsValidator propertyValidationSettingsValidator,
            IContentTypeModelRepository contentTypeModelRepository,
            IContentTypeBaseResolver contentTypeBaseResolver)
        {
            _epiRepository = epiRepository ?? throw new ArgumentNullException(nameof(epiRepository));
            _contentTypeMapper = contentTypeMapper ?? throw new ArgumentNullException(nameof(contentTypeMapper));
            _contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));
            _validationSettingsMapper = validationSettingsMapper ?? throw new ArgumentNullException(nameof(validationSettingsMapper));
            _propertyValidationSettingsRepository = propertyValidationSettingsRepository ?? throw new ArgumentNullException(nameof(propertyValidationSettingsRepository));
            _availabilityService = availabilityService ?? throw new ArgumentNullException(nameof(availabilityService));
            _availableSettingsRepository = availableSettingsRepository ?? throw new ArgumentNullException(nameof(availableSettingsRepository));
            _principalAccessor = principalAccessor ?? throw new ArgumentNullException(nameof(principalAccessor));
            _contextCache = contextCache ?? throw new ArgumentNullException(nameof(contextCache));
            _propertySettingsRepository = propertySettingsRepository ?? throw new ArgumentNullException(nameof(propertySettingsRepository));
            _propertyValidationSettingsValidator = propertyValidationSettingsValidator;
            _contentTypeModelRepository = contentTypeModelRepository;
            _contentTypeBaseResolver = contentTypeBaseResolver;
        }

        /// <inheritdoc />
        public Task<IPagedEnumerable<ContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default)
        {
            // Throws if the options are null or invalid, so the rest of the method can use them
            // directly.
            ArgumentExceptionExtensions.ThrowIfNullOrInvalid(options, "options");
            List<EPiServer.DataAbstraction.ContentType> contentTypes;
            // Without a container type every repository type is a candidate; with one, only the
            // types the current principal may create under it.
            if (options.ForContainerType == null)
            {
                contentTypes = _epiRepository.List().ToList();
            }
            else
            {
                // Resolves the container key to its type name, since the availability service
                // works on names; an unknown container yields an empty page instead of an error.
                var forContainerTypeName = _epiRepository.Load(options.ForContainerType)?.Name;
                if (forContainerTypeName == null)
                {
                    return Task.FromResult(PagedEnumerable.Empty<ContentType>());
                }
                contentTypes = _availabilityService.ListAvailable(forContainerTypeName, _principalAccessor.Principal).ToList();
                if (contentTypes.Count == 0)
                {
                    return Task.FromResult(PagedEnumerable.Empty<ContentType>());
                }
            }
            // Filter out system types that should be hidden (e.g. SysFileContent which has no DB table)
            contentTypes.RemoveAll(x => SystemContentTypes.Hidden.Contains(x.GUID));
            // Filter by sources if specified
            var sourceFilter = options.Sources.Select(x => StringComparer.OrdinalIgnoreCase.Equals(x, "DEFAULT") ? "" : x).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // An empty filter keeps every source.
            if (sourceFilter.Count > 0)
            {
                contentTypes.RemoveAll(x => !sourceFilter.Contains(ContentTypeMapper.GetContentTypeSource(x)));
            }
            // Paging happens before mapping, so only the types on the requested page are converted
            // to the public model; entries built here never carry a public type, so the mapper
            // always runs.
            return Task.FromResult(contentTypes
                .Select(x => new ContentTypeEntry(EPiContentType: x))
                .ToList()
                .SlicePage(options)
                .Select(c => c.PublicContentType
                             ?? _contentTypeMapper.MapToPublic(c.EPiContentType!)));
        }

        /// <inheritdoc />
        public Task<ContentType?> GetAsync(string key, CancellationToken cancellationToken = default)
        {
            var context = new QueryContext { Key = key };
            InternalGet(context);
            return Task.FromResult(context.PublicContentType);
        }

        /// <summary>
        /// Fills the context in place so callers can use both forms: delete needs the internal type
        /// to remove and the public one to return. Key must not be null, since its length is read
        /// first.
        /// </summary>
        private void InternalGet(QueryContext context)
        {
            var keyLength = context.Key.Length;
            // Out-of-range keys leave both results null, which callers treat as not found.
            if (keyLength > KeyMaxLength || keyLength == 0)
            {
                return;
            }
            context.InternalContentType = _epiRepository.Load(context.Key);
            // The public form is only mapped when the repository found a type; otherwise it stays
            // null.
            context.PublicContentType = context.InternalContentType != null ? _contentTypeMapper.MapToPublic(context.InternalContentType) : null;
        }

        /// <inheritdoc />
        public async Task CreateAsync(CreateCommandContext<ContentType> context, CancellationToken cancellationToken = default)
        {
            // Ensure unique key
            var key = context.Input.Key;
            // A missing key is replaced with a generated one before model validation, so a keyless
            // input still passes the required-key rule.
            if (string.IsNullOrEmpty(key))
            {
                context.Input.Key = ResourceKey.New();
            }
            if (!context.ValidateModel())
            {
                return;
            }
            // The duplicate check uses the key as supplied; a generated key is not looked up here,
            // and a clash at save time is still caught by the Name conflict handler.
            if (!string.IsNullOrEmpty(key) && _epiRepository.Load(key) != null)
            {
                context.ConflictingResource($"A content type with the key '{key}' already exists.");
                return;
            }
            // Reserved-name errors are recorded without returning; they stop the create at the
            // problem check after settings validation, so property and settings errors can be
            // reported together.
            ValidateNoSystemProperties(context.Input, context);
            // Construct the map context and map the content type to internal
            var map = new ContentTypeMappingContext(context) { Public = context.Input };
            // Builds the internal type and its availability setting from the public input; a
            // missing result means mapping failed and has already recorded why.
            _contentTypeMapper.MapToInternal(map);
            if (map.HasProblems || map.Internal is null || map.InternalAvailability is null)
            {
                return;
            }
            // Must run before saving: it checks property settings and gives each property
            // definition that needs one a settings container id, so that id is saved with the
            // definition.
            ValidateSettingsAndEnsureContainer(map);
            if (context.HasProblems)
            {
                return;
            }
            // Save
            try
            {
                // Options for a single-type create: data-loss warnings are not ignored, unlike a
                // batch save that may be told to ignore them.
                _epiRepository.Save(map.Internal, ContentTypeSaveOptionsFactory.CreateOptions(false, false));
            }
            catch (ConflictingResourceException e) when (e.Member == "Name")
            {
                context.ConflictingResource($"A content type with the key '{context.Input.Key}' already exists.");
                return;
            }
            catch (ValidationException e)
            {
                MapValidationException(e, context);
                return;
            }
            // Settings, validation rules and availability are written only after the type saved
            // successfully; a failure in them does not undo the save.
            UpdateSettings(map.InternalSettings, context.Input);
            UpdateValidationSettings(context, context.Input, map.Internal);
            UpdateAvailabilitySettings(map.Internal, map.InternalAvailability);
            // Return
            if (context.ReturnRepresentation)
            {
                // Reloads from the repository so the result reflects what was actually stored, not
                // the input.
                context.Result = await GetAsync(context.Input.Key, cancellationToken);
            }
        }

        /// <inheritdoc />
        public async Task PatchAsync(PatchCommandContext<ContentType> context, CancellationToken cancellationToken = default)
        {
            // The current representation is loaded first because the precondition check and the
            // patch both work against it.
            context.Existing = await GetAsync(context.Key, cancellationToken);
            if (context.Existing == null)
            {
                context.NotFound();
                return;
            }
            // Precondition is checked before the patch is applied, so a stale request changes
            // nothing.
            if (!context.CheckPrecondition())
            {
                return;
            }
            // Apply patch
            context.ApplyPatch();
            if (!context.ValidateRestrictedResource())
            {
                return;
            }
            if (!context.ValidateModel())
            {
                return;
            }
            // Save
            var batch = new BatchContext(context, context.Patched)
            {
                IgnoreDataLossWarnings = context.GetItem<bool>("ignoreDataLossWarnings")
            };
            if (!SaveBatch(batch))
            {
                return;
            }
            // Return
            if (context.ReturnRepresentation)
            {
                context.Result = await GetAsync(context.Key, cancellationToken);
            }
        }

        /// <inheritdoc />
        public void ExtendedPatchValidation(PatchCommandContext<ContentType> context)
        {
            // Source cannot be changed by a patch; the comparison ignores case and treats two
            // nulls as equal.
            if (!string.Equals(context.Existing?.Source, context.Patched?.Source, StringComparison.OrdinalIgnoreCase))
            {
                context.AddReadOnlyError("source");
            }
            // Base types are compared as strings with a missing value as empty, so removing or
            // setting the base type counts as a change just like switching it.
            var existingBaseType = context.Existing!.BaseType.HasValue ? context.Existing.BaseType.Value.ToString() : string.Empty;
            var patchedBaseType = context.Patched!.BaseType.HasValue ? context.Patched.BaseType.Value.ToString() : string.Empty;
            if (!string.Equals(existingBaseType, patchedBaseType, StringComparison.OrdinalIgnoreCase))
            {
                context.AddNotModifiableError("baseType", ProblemType.InvalidBaseType);
            }
        }

        /// <inheritdoc />
        public Task ImportAsync(ManifestSectionImportContext<ContentType> context, CancellationToken cancellationToken = default)
        {
            // All imported types go into one batch so they are checked together and saved in one
            // repository call.
            var batch = new BatchContext(context, context.Input)
            {
                IgnoreDataLossWarnings = context.IgnoreDataLossWarnings
            };
            // Check keys are present.
            if (context.Input.Any(x => string.IsNullOrEmpty(x.Key)))
            {
                context.AddError("All content types must have a key assigned.");
            }
            // Save
            if (SaveBatch(batch))
            {
                // The import count is set only when the whole batch saved; a failed batch reports
                // zero imported types.
                context.ImportCount = batch.Batch.Count;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Works in phases, each run over the whole batch before any problem check, so every type's
        /// errors are reported together: model validation, then checks against existing types, then
        /// mapping and settings validation, then one save, then settings. Returns false as soon as
        /// a phase has recorded problems, with nothing saved at that point.
        /// </summary>
        private bool SaveBatch(BatchContext context)
        {
            foreach (var map in context.Batch)
            {
                // Each error is tagged with the type's key and the InvalidModel code so batch
                // errors can be traced to the type they belong to.
                var publicValidationResult = ModelValidator.TryValidate(map.PublicType, out var publicValidationErrors);
                if (!publicValidationResult)
                {
                    context.AddErrors(publicValidationErrors!.Select(x => { 
                        x.Resource = map.PublicType.Key;
                        x.Code = ProblemType.InvalidModel;
                        return x;
                    }));
                }
            }
            if (context.HasProblems)
            {
                return false;
            }
            foreach (var map in context.Batch)
            {
                // Null means the key is new. Existing types are cloned as writable because the
                // mapper updates them in place.
                map.ExistingInternalType = _epiRepository.Load(map.PublicType.Key)?.CreateWritableClone();
                ValidateBaseTypeHasNotChanged(map, context);
                ValidateNullProperties(map, context);
                ValidateRestrictedType(map, context);
                ValidateNoSource(map, context);
                ValidateNoSystemProperties(map.PublicType, context);
            }
            if (context.HasProblems)
            {
                return false;
            }
            foreach (var map in context.Batch)
            {
                // Passing the batch lets the mapper and validators accept references to types that
                // are being created in this same batch.
                var contentTypeMappingContext = new ContentTypeMappingContext(context) { Public = map.PublicType, Internal = map.ExistingInternalType, CurrentBatch = context.Batch };
                // Types whose mapping fails keep no updated internal type; the mapping context
                // records the problem, and the check after this loop stops the save.
                if (_contentTypeMapper.MapToInternal(contentTypeMappingContext) 
                    && contentTypeMappingContext.Internal is not null 
                    && contentTypeMappingContext.InternalAvailability is not null)
                {
                    map.UpdatedInternalType = contentTypeMappingContext.Internal;
                    map.UpdatedInternalAvailability = contentTypeMappingContext.InternalAvailability;
                    // Validation of content type properties and settings. Settings validation requires that the content type is valid (so settings validation come after content type is validated).
                    ValidateSettingsAndEnsureContainer(contentTypeMappingContext);
                    map.UpdatedInternalSettings = contentTypeMappingContext.InternalSettings;
                }
            }
            if (context.HasProblems)
            {
                return false;
            }
            // Save
            try
            {
                // All types are saved in one call, so references between types in the batch can
                // resolve together; the data-loss flag decides whether breaking changes are
                // rejected.
                _epiRepository.Save(context.Batch.Select(u => u.UpdatedInternalType!), ContentTypeSaveOptionsFactory.CreateOptions(context.IgnoreDataLossWarnings, true));
            }
            catch (VersionValidationException e)
            {
                context.AddError($"The changes to '{(e.Value as EPiServer.DataAbstraction.ContentType)?.Name}' are considered breaking and could potentially result in data loss. Use the 'ignoreDataLossWarnings' option to apply the changes anyway.", null, null, ProblemType.BreakingChanges);
                return false;
            }
            catch (ValidationException e)
            {
                MapValidationException(e, context);
                return false;
            }
            catch (InvalidDependencyException e)
            {
                // When the exception names the property, the error points at that property's
                // contentType member, e.g. "properties.teaser.contentType"; otherwise it has no
                // member path.
                var invalidPropertyName = e.Data["PropertyName"]?.ToString();
                context.AddError(e.Message, invalidPropertyName == null ? null : $"properties.{invalidPropertyName}.contentType");
                return false;
            }
            // Runs only after the batch save succeeded, so settings are never written for types
            // that were not saved.
            foreach (var map in context.Batch)
            {
                UpdateSettings(map.UpdatedInternalSettings!, map.PublicType!);
                UpdateValidationSettings(context, map.PublicType, map.UpdatedInternalType!, map.ExistingInternalType);
                UpdateAvailabilitySettings(map.UpdatedInternalType!, map.UpdatedInternalAvailability!);
            }

            return true;
        }

        /// <summary>
        /// Only the first property with a null value is reported. When none is null, FirstOrDefault
        /// yields a default pair whose key is null, so no error is added.
        /// </summary>
        private static void ValidateNullProperties(ContentTypeMap map, BatchContext context)
        {
            var nullEntry = map.PublicType.Properties.FirstOrDefault(x => x.Value is null);
            if (nullEntry.Key is not null)
            {
                context.AddError($"The dictionary has an entry with key '{nullEntry.Key}' that has a value that is null.", "Properties", resource: map.PublicType.Key);
            }
        }

        /// <summary>
        /// Applies only to updates; new keys have no existing type and pass.
        /// </summary>
        private static void ValidateRestrictedType(ContentTypeMap map, BatchContext context)
        {
            if (map.ExistingInternalType == null)
            {
                return;
            }
            // System types get one error and no further check, so a system type that also has a
            // model type is reported once.
            if (SystemContentTypes.All.Contains(map.ExistingInternalType.GUID))
            {
                context.AddError($"The key '{map.PublicType.Key}' refers to a system content type. System types are read-only and cannot be updated.", resource: map.PublicType.Key);
                return;
            }
            // Types defined by a code model carry a ModelType and can only change through that
            // model.
            if (map.ExistingInternalType.ModelType != null)
            {
                context.AddError($"The key '{map.PublicType.Key}' refers to a content type added using a typed model that can only be updated by modifying this model.", "key", resource: map.PublicType.Key);
            }
        }

        private static void ValidateNoSource(ContentTypeMap map, BatchContext context)
        {
            // Only existing types are checked; a new type never has an existing source, and an
            // empty source counts as none.
            if (!string.IsNullOrEmpty(map.ExistingInternalType?.Source))
            {
                context.AddError($"The content type '{map.PublicType.DisplayName}' originates from source '{map.ExistingInternalType.Source}' and cannot be updated through API.", "source", map.PublicType.Key);
            }
        }

        private void ValidateBaseTypeHasNotChanged(ContentTypeMap map, BatchContext context)
        {
            // A missing public base type is compared as Undefined, so an existing type whose base
            // is anything else is reported as changed.
            if (map.ExistingInternalType != null
                && map.ExistingInternalType.Base != _contentBaseTypeMapper.MapToInternal(map.PublicType.BaseType ?? ContentBaseType.Undefined)) 
            {
                context.AddError($"The content type base type cannot be changed once created. The content type '{map.PublicType.Key}' with base type '{map.PublicType.BaseType}' does not match the existing base type '{_contentBaseTypeMapper.MapToPublic(map.ExistingInternalType.Base)}'.", "baseType", map.PublicType.Key, ProblemType.InvalidBaseType);
            }
        }

        /// <summary>
        /// Validates that property names in the content type do not conflict with system property definitions.
        /// </summary>
        private void ValidateNoSystemProperties(ContentType contentType, OperationContext context)
        {
            // The base type chain maps to an internal base, then to a CLR type, then to that
            // type's model; when there is no model there are no reserved names to check.
            ContentTypeBase internalBaseType = _contentBaseTypeMapper.MapToInternal(contentType.BaseType ?? ContentBaseType.Undefined);
            Type baseType = _contentTypeBaseResolver.Resolve(internalBaseType);
            ContentTypeModel model = _contentTypeModelRepository.GetContentTypeModel(baseType);
            if (model is null)
            {
                return;
            }
            foreach (string key in contentType.Properties.Keys)
            {
                // Names match case-insensitively; only model properties marked with
                // SystemPropertyAttribute are reserved, and every reserved name used adds its own
                // error.
                var existingDefinition = model.PropertyDefinitionModels.FirstOrDefault(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, key));
                if (existingDefinition is not null && existingDefinition.Attributes.AttributeExist<EPiServer.DataAnnotations.SystemPropertyAttribute>())
                {
                    context.AddError($"The property name '{key}' is reserved for metadata for this content type.", "properties", resource: contentType.Key);
                }
            }
        }

        /// <summary>
        /// Runs after mapping, because each public property must already have a matching internal
        /// property definition; First throws if mapping produced none. Fills the mapping context's
        /// settings list, which the caller later writes with UpdateSettings.
        /// </summary>
        private void ValidateSettingsAndEnsureContainer(ContentTypeMappingContext context)
        {

            foreach (var (key, publicProperty) in context.Public.Properties)
            {
                var currentContentType = context.Internal;
                var propertyDefinition = currentContentType!.PropertyDefinitions.First(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                var validationContext = new PropertyValidationSettingsMappingContext(context, key)
                {
                    ContentType = context.Public,
                    Public = publicProperty,
                    Key = key,
                    Internal = []
                };
                // Validation settings have to be set ahead of mapping the settings container.
                _validationSettingsMapper.MapToInternal(validationContext);
                // Only properties with validation settings are validated and need a settings
                // container.
                if (validationContext.Internal?.Count > 0)
                {
                    // The settings get the content type's Saved value before validation.
                    validationContext.Internal.ForEach(x => x.Saved = currentContentType.Saved);
                    try
                    {
                        // 1. Get the validContentTypesKeys both from database and in the batch
                        // Valid type keys come from the repository names plus the keys in the
                        // current batch, so a property may name a type created in the same import.
                        var contentTypeKeys = _epiRepository.List().Select(c => c.Name); // List all content type keys in repository (database)
                        var contentTypeKeysInBatch = context.CurrentBatch?.Select(x => x.PublicType.Key) ?? [];  // List all content type keys in current batch to be saved
                        var validContentTypeKeys = contentTypeKeys.Concat(contentTypeKeysInBatch).Distinct().ToList();
                        // 2. Add current type keys and key in current batch to the validContentTypeKeys collection
                        // 3. Pass as argument to the Validate method
                        validationContext.Internal.ForEach(s => _propertyValidationSettingsValidator.Validate(propertyDefinition, s, new PropertyValidationSettingsValidatorOptions { ValidContentTypes = validContentTypeKeys }));                        
                    }
                    catch (AllowedTypesValidationSettingsException e)
                    {
                        // Array properties report under their items member, as in ExtractErrors.
                        foreach (var (resource, message) in ExtractErrors(key, publicProperty.Type == PropertyDataType.Array, e))
                        {
                            context.AddError(message, resource, context.Public.Key, ProblemType.InvalidModel);
                        }
                    }
                    // A settings container id is assigned only when the property has none, so an
                    // existing container is reused, never replaced.
                    if (propertyDefinition.SettingsID == Guid.Empty)
                    {
                        propertyDefinition.SettingsID = Guid.NewGuid();
                    }
                }
                // Settings have to be handled separately from the validation settings
                var settingsContext = new PropertySettingsMappingContext(context, $"properties.{key}") { Public = publicProperty, Key = key, Internal = [] };
                // General settings are mapped from the same public property into their own list,
                // separate from validation settings.
                SettingsMapper.MapToInternal(settingsContext);
                // Added even when empty; UpdateSettings treats an empty list as a request to
                // remove known settings from an existing container.
                context.InternalSettings.Add(new PropertySettingsMap(propertyDefinition, settingsContext.Internal));
                // Get or create settings container.
                if (settingsContext.Internal.Count > 0 && propertyDefinition.SettingsID == Guid.Empty)
                {
                    propertyDefinition.SettingsID = Guid.NewGuid();
                }
            }
        }

        /// <summary>
        /// Turns repository validation failures into API errors, renaming internal members and the
        /// word "Block" to their public names.
        /// </summary>
        private void MapValidationException(ValidationException ex, OperationContext context)
        {
            var validationErrors = ex.ExtractValidationErrors();
            foreach (var error in validationErrors)
            {
                var resource = error.PropertyName ?? string.Empty;
                // Each mapping rewrites the resource when it starts with that internal name;
                // Replace changes every occurrence in the string, e.g. "Block.Name" becomes
                // "Component.Name".
                foreach (var kvp in _internalToPublicPropertyNameMappings)
                {
                    if (resource.StartsWith(kvp.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        resource = resource.Replace(kvp.Key, kvp.Value, StringComparison.OrdinalIgnoreCase);
                    }
                }
                // Messages are rewritten too, so "Block" in text appears as the Component base
                // type name.
                var errorMessage = error.ErrorMessage.Contains("Block")
                    ? error.ErrorMessage.Replace("Block", ContentBaseType.Component.ToString())
                    : error.ErrorMessage;

                context.AddError(errorMessage, resource);
            }
        }

        /// <inheritdoc />
        public Task DeleteAsync(DeleteCommandContext<ContentType> context, CancellationToken cancellationToken = default)
        {
            // Loads both forms at once: the public type becomes the response, the internal type is
            // what gets deleted.
            var queryContext = new QueryContext { Key = context.Key };
            InternalGet(queryContext);
            context.Result = queryContext.PublicContentType;
            if (context.Result == null)
            {
                context.NotFound();
                return Task.CompletedTask;
            }
            // Restricted types and the precondition are checked before anything is deleted; a
            // failure in either leaves the type untouched.
            if (!context.ValidateRestrictedResource())
            {
                return Task.CompletedTask;
            }
            if (!context.CheckPrecondition())
            {
                return Task.CompletedTask;
            }
            try
            {
                // Repository refusals arrive as DataAbstractionException and become dependency
                // conflicts rather than errors thrown from this method.
                _epiRepository.Delete(queryContext.InternalContentType!);
            }
            catch (DataAbstractionException e)
            {
                HandleDeletionConflict(context, e);
                return Task.CompletedTask;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the exception's Parameters type, then its message text, to tell which dependency
        /// blocked the delete. If nothing matches, the conflict carries the exception's message.
        /// </summary>
        private static void HandleDeletionConflict(DeleteCommandContext<ContentType> context, DataAbstractionException ex)
        {
            if (ex.Parameters is IEnumerable<EPiServer.ContentSources.ContentSourceModel> contentSourceModels)
            {
                // Only the first content source is named; First assumes the sequence is not empty.
                context.DependencyConflict($"Unable to delete content type '{context.Key}' because it is currently in use by content sources. The first conflicting content source key is '{contentSourceModels.First().Key}'");
                return;
            }
            if (ex.Parameters is IEnumerable<EPiServer.ContentBindings.ContentBindingDefinition> contentBindingDefinitions)
            {
                context.DependencyConflict($"Unable to delete content type '{context.Key}' as content bindings using this type exist. The first conflicting content binding is '{contentBindingDefinitions.FirstOrDefault()?.Key}'");
                return;
            }
            // Both message forms mean the type is still in use; a non-empty id-to-name dictionary
            // means other content types reference it, otherwise instances exist.
            if (ex.Message.StartsWith("Instances of type ", StringComparison.InvariantCulture)
                || ex.Message.EndsWith("It is in use on other content types.", StringComparison.InvariantCulture))
            {
                if (ex.Parameters is Dictionary<int, string> conflictsDictionary && conflictsDictionary.Count > 0)
                {
                    context.DependencyConflict($"Unable to delete content type '{context.Key}' because it is referenced by other content types, such as '{conflictsDictionary.Values.FirstOrDefault()}'.");
                    return;
                }

                context.DependencyConflict($"Unable to delete content type '{context.Key}' as content instances of this type exist.");
                return;
            }
            context.DependencyConflict($"Unable to delete content type '{context.Key}'. {ex.Message}");
        }

        /// <summary>
        /// Writes each property's mapped settings into its settings container. Settings of types
        /// SettingsMapper knows are owned here and may be replaced or removed; other types in the
        /// container are left as they are.
        /// </summary>
        private void UpdateSettings(List<PropertySettingsMap> propertySettings, ContentType contentType)
        {
#pragma warning disable 618
            void RemoveWrapperIfKnownType(EPiServer.Core.PropertySettings.PropertySettingsContainer container, EPiServer.Core.PropertySettings.PropertySettingsWrapper wrapper)
            {
                if (SettingsMapper.KnownSettingsTypes.Contains(wrapper.PropertySettings.GetType()))
                {
                    container.RemoveSettings(wrapper);
                }
            }
            foreach (var (propertyDefinition, settingsList) in propertySettings)
            {
                // Properties absent from the public type are skipped, so their containers stay
                // unchanged.
                if (!contentType.Properties.TryGetValue(propertyDefinition.Name, out _))
                {
                    continue;
                }
                if (settingsList.Count > 0)
                {
                    // A new container is one found under no existing id, using the id assigned in
                    // ValidateSettingsAndEnsureContainer.
                    var container = GetOrCreateContainer(propertyDefinition, out var isNew);
                    if (isNew)
                    {
                        // Readd settings to new container (ignore existing)
                        foreach (var settings in settingsList)
                        {
                            container.AddSettings(settings);
                        }
                    }
                    else
                    {
                        // Update any settings exist otherwise add
                        // Readd settings to existing container (replace existing)
                        foreach (var settings in settingsList)
                        {
                            // Settings are matched by their CLR type, so a container holds at most
                            // one settings object per type from this path, and a match is replaced
                            // rather than duplicated.
                            var existingSetting = container.GetSetting(settings.PropertySettings.GetType());
                            if (existingSetting != null)
                            {
                                existingSetting.PropertySettings = settings.PropertySettings;
                            }
                            else
                            {
                                container.AddSettings(settings);
                            }
                        }

                        // Known setting types that the public model no longer lists are removed,
                        // so a cleared setting does not survive an update.
                        foreach (var (_, setting) in container.Settings)
                        {
                            if (!settingsList.Any(x => x.PropertySettings.GetType() == setting.PropertySettings.GetType()))
                            {
                                RemoveWrapperIfKnownType(container, setting);
                            }
                        }
                    }
                    // The container is saved only after all adds, replacements and removals.
                    _propertySettingsRepository.Save(container);
                }
                else
                {
                    // With no mapped settings a container is never created, only an existing one
                    // is emptied of known types.
                    if (_propertySettingsRepository.TryGetContainer(propertyDefinition.SettingsID, out var container))
                    {
                        foreach (var (_, setting) in container.Settings)
                        {
                            RemoveWrapperIfKnownType(container, setting);
                        }
                        _propertySettingsRepository.Save(container);
                    }
                }
#pragma warning restore 618
            }
        }

        /// <summary>
        /// Produces an (API member path, message) pair for each failed allowed or restricted types
        /// list.
        /// </summary>
        private static IEnumerable<(string resource, string message)> ExtractErrors(string propertyName, bool isList, AllowedTypesValidationSettingsException ex)
        {
            // When the exception carries per-list data, each key gives one error; any key other
            // than "AllowedTypes" is reported as restrictedTypes.
            if (ex.Data?.Count > 0)
            {
                foreach (var key in ex.Data.Keys)
                {
                    // e.g. key "AllowedTypes" on array property "teaser" gives resource
                    // "properties.teaser.items.allowedTypes".
                    var restrictionName = (string)key == "AllowedTypes" ? "allowedTypes" : "restrictedTypes";
                    var resource = isList
                      ? $"properties.{propertyName}.items.{restrictionName}"
                      : $"properties.{propertyName}.{restrictionName}";
                    yield return (resource, message: ex.Data[key] as string ?? string.Empty);
                }
                // Stops here so the single-key fallback below is not reported as well.
                yield break;
            }
            // The fallback uses the exception's own key and builds its message from the invalid
            // type list when one is present.
            var name = ex.Key == "AllowedTypes" ? "allowedTypes" : "restrictedTypes";
            var r = isList
                  ? $"properties.{propertyName}.items.{name}"
                  : $"properties.{propertyName}.{name}";
            yield return (r, message: ExtractErrorMessage(name, ex));
        }

        /// <summary>
        /// Runs after the save and maps validation settings again from the public type. New
        /// settings are assigned to the saved definition; a property that now has none loses the
        /// settings it had before. previousContentType is null on create, so nothing is cleared
        /// there.
        /// </summary>
        private void UpdateValidationSettings(OperationContext context, ContentType publicContentType, EPiServer.DataAbstraction.ContentType currentContentType, EPiServer.DataAbstraction.ContentType? previousContentType = null)
        {
            foreach (var (key, publicProperty) in publicContentType.Properties)
            {
                var validationContext = new PropertyValidationSettingsMappingContext(context, key)
                {
                    ContentType = publicContentType,
                    Public = publicProperty,
                    Key = key
                };

                _validationSettingsMapper.MapToInternal(validationContext);
                if (validationContext.Internal?.Count > 0)
                {
                    // The settings are stamped with the saved type's Saved value before they are
                    // assigned.
                    validationContext.Internal.ForEach(x => x.Saved = currentContentType.Saved);
                    var propertyDefinition = currentContentType!.PropertyDefinitions.First(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    _propertyValidationSettingsRepository.Assign(propertyDefinition, validationContext.Internal);
                }
                else if (previousContentType != null)
                {
                    var propertyDefinition = previousContentType.PropertyDefinitions.FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    // Clear, if was defined before (only possible for updates).
                    if (propertyDefinition != null && _propertyValidationSettingsRepository.List(propertyDefinition).Any())
                    {
                        _propertyValidationSettingsRepository.Clear(propertyDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Extracts an error message if the <paramref name="restrictionName"/> is invalid. Otherwise returns the exception message.
        /// Disregards the validation setting key as inner exceptions don't always contain the key.
        /// </summary>
        private static string ExtractErrorMessage(string restrictionName, AllowedTypesValidationSettingsException ex)
        {
            // e.g. invalid types ["a", "b"] give "The allowedTypes field contains one or more
            // invalid content types: 'a', 'b'."; with none listed the exception message is used.
            return ex.InvalidContentTypes is { Count: > 0 }
                ? $"The {restrictionName} field contains one or more invalid content types: '{string.Join("', '", ex.InvalidContentTypes)}'."
                : ex.Message;
        }

        private void UpdateAvailabilitySettings(EPiServer.DataAbstraction.ContentType epiContentType, AvailableSetting epiAvailability)
        {
            try
            {
                // The context cache flag is set only while the setting is registered and removed
                // in finally, so it never outlives this call, even when registration throws.
                _contextCache["ContentTypeRepository:Saved"] = true;
                _availableSettingsRepository.RegisterSetting(epiContentType, epiAvailability);
            }
            finally
            {
                _contextCache["ContentTypeRepository:Saved"] = null;
            }
        }

        /// <summary>
        /// A new container is not stored here; the caller fills it and saves it through the
        /// settings repository.
        /// </summary>
        private EPiServer.Core.PropertySettings.PropertySettingsContainer GetOrCreateContainer(EPiServer.DataAbstraction.PropertyDefinition propertyDefinition, out bool isNew)
        {
            if (_propertySettingsRepository.TryGetContainer(propertyDefinition.SettingsID, out var container))
            {
                isNew = false;
                return container;
            }
            isNew = true;
            return new EPiServer.Core.PropertySettings.PropertySettingsContainer(propertyDefinition.SettingsID);
        }

        /// <summary>
        /// List entries carry the internal type for mapping; the public slot allows a mapped value
        /// to be used without mapping it again.
        /// </summary>
        private record ContentTypeEntry(EPiServer.DataAbstraction.ContentType? EPiContentType = null, ContentType? PublicContentType = null);

        /// <summary>
        /// Carries a lookup's key and both the internal and public results from InternalGet to get
        /// and delete.
        /// </summary>
        private sealed class QueryContext
        {
            public required string Key { get; init; }
            public EPiServer.DataAbstraction.ContentType? InternalContentType { get; set; }
            public ContentType? PublicContentType { get; set; }
        }

        /// <summary>
        /// Shares the outer operation's context so errors recorded while saving reach the outer
        /// request. It also holds one map per content type, which each phase fills in turn.
        /// </summary>
        private sealed class BatchContext : OperationContext
        {
            /// <summary>
            /// The params parameter lets a patch pass one content type and an import pass many.
            /// </summary>
            public BatchContext(OperationContext outerContext, params IEnumerable<ContentType> batch) : base(outerContext)
            {
                Batch = batch.Select(ct => new ContentTypeMap(ct)).ToList();
            }

            public List<ContentTypeMap> Batch { get; }

            /// <summary>
            /// Do not throw or block on data loss og reindex warnings.
            /// </summary>
            public bool IgnoreDataLossWarnings { get; init; }
        }
    }
}
