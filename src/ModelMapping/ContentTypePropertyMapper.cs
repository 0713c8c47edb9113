/*
 * Translates property definitions between the public contract's ContentTypeProperty and
 * EPiServer's PropertyDefinition, in both directions. Going inward, MapToInternal builds a
 * PropertyTypeInfo snapshot and runs a fixed chain of type mappers (special, component, standard
 * list, standard), where the first non-null result wins. It then checks formats, the group and the
 * indexing type, and records every problem on the shared ContentTypePropertyMappingContext instead
 * of throwing. Going outward, MapToPublic runs a mirror chain over the internal definition type,
 * wraps List kinds into arrays, fills content-type names from item type references, and then calls
 * the settings mapper before the validation mapper. Content types referenced by components or
 * content references are looked up in the request batch before the loader.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.PropertyFormats;
using ContentType = EPiServer.DataAbstraction.ContentType;
using IndexingType = EPiServer.DataAbstraction.IndexingType;
using PropertyDataType = Dalnonix.Cms.Contracts.V1.Content.PropertyDataType;
using RuntimeModel = EPiServer.DataAbstraction.RuntimeModel;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Holds only readonly collaborators set in the constructor; per-property state, errors and the
/// batch of content types travel on the context passed into each inward call.
/// </summary>
internal class ContentTypePropertyMapper
{
    /// <summary>
    /// Resolves content types by key during inward mapping and by GUID during outward mapping.
    /// </summary>
    private readonly EPiContentTypeLoader _epiContentTypeLoader;
    /// <summary>
    /// Source of every PropertyDefinitionType the inward mappers return, loaded by CLR type, by
    /// Block data type or by matching Name in its list.
    /// </summary>
    private readonly IPropertyDefinitionTypeRepository _propertyDefinitionTypeRepository;
    private readonly ITabDefinitionRepository _tabDefinitionRepository;
    /// <summary>
    /// Consulted only by IsSystemProperty to read attributes from the runtime property model.
    /// </summary>
    private readonly RuntimeModel.IContentTypeModelRepository _contentTypeModelRepository;
    private readonly IPropertyFormatFacade _propertyFormatFacade;
    private readonly ValidationSettingsMapper _validationSettingsMapper;
    private readonly SettingsMapper _settingsMapper;
    private readonly PropertyGroupMapper _propertyGroupMapper;

    /// <summary>
    /// Group assigned when the public group is null or empty; it is also the one group allowed to
    /// resolve to no tab without an error.
    /// </summary>
    private const string DefaultPropertyGroup = "Content";

    /// <summary>
    /// Sentinel returned by MapToInternalIndexingType for public values outside the four known
    /// members; comparing against it is what raises the unknown-indexing-type error.
    /// </summary>
    private static readonly IndexingType InvalidIndexingType = (IndexingType)(-2);

    /// <summary>
    /// Definition types that MapToPublicStandardType emits with an empty format; any other type
    /// reaching that method gets its Name as the public format, so adding a type here changes its
    /// public output.
    /// </summary>
    private static readonly HashSet<Type> StandardTypes = new()
    {
        typeof(PropertyBoolean),
        typeof(PropertyLongString),
        typeof(PropertyNumber),
        typeof(PropertyFloatNumber),
        typeof(PropertyDate),
        typeof(PropertyContentReference),
        typeof(PropertyUrl),
        typeof(PropertyJsonString),
        typeof(PropertyContentAreaItem),
        typeof(PropertyLinkItem),
        typeof(PropertyXhtmlString)
    };

    public ContentTypePropertyMapper(
        EPiContentTypeLoader epiContentTypeLoader,
        IPropertyDefinitionTypeRepository propertyDefinitionTypeRepository,
        ITabDefinitionRepository tabDefinitionRepository,
        RuntimeModel.IContentTypeModelRepository contentTypeModelRepository,
        IPropertyFormatFacade propertyFormatFacade,
        ValidationSettingsMapper validationSettingsMapper,
        SettingsMapper settingsMapper,
        PropertyGroupMapper propertyGroupMapper)
    {
        _epiContentTypeLoader = epiContentTypeLoader;
        _propertyDefinitionTypeRepository = propertyDefinitionTypeRepository;
        _tabDefinitionRepository = tabDefinitionRepository;
        _contentTypeModelRepository = contentTypeModelRepository;
        _propertyFormatFacade = propertyFormatFacade;
        _validationSettingsMapper = validationSettingsMapper;
        _settingsMapper = settingsMapper;
        _propertyGroupMapper = propertyGroupMapper;
    }

    /// <summary>
    /// Mutates context.Internal from context.Public and reports problems on the context. The type
    /// is mapped first, and when that fails nothing else is applied or checked, so a bad type
    /// yields only type errors; every later step runs even after an error, so one call can record
    /// several.
    /// </summary>
    public void MapToInternal(ContentTypePropertyMappingContext context)
    {
        ContentTypeProperty property = context.Public;
        PropertyDefinition internalProperty = context.Internal;

        // Items being null yields a default item type and null item format and item content type.
        PropertyTypeInfo typeInfo = GetTypeInfo(property);

        // Handle type (and specialized types).
        InternalPropertyTypeInfo internalPropertyTypeInfo = MapToInternalType(typeInfo, context);

        // If failed to map to internal type (errors are added to the context), return.
        if (internalPropertyTypeInfo == default) return;

        // Written only after the default check passed, so a failed type mapping leaves the
        // internal type, kind and reference untouched.
        internalProperty.ItemTypeReference = internalPropertyTypeInfo.ItemTypeReference;
        internalProperty.Type = internalPropertyTypeInfo.Type;
        internalProperty.Kind = internalPropertyTypeInfo.Kind;

        // Process validation info.
        ValidateFormat(context, typeInfo);

        // If the group is null or empty, set it to the default value.
        if (string.IsNullOrEmpty(property.Group))
        {
            // Writes back to the public object, so the caller sees 'Content' on the incoming
            // property, and the checks below always work with a non-empty group.
            property.Group = DefaultPropertyGroup;
        }

        // Append a validation error if group key matches a reserved name.
        if (PropertyGroupMapper.InternalToPublicMapping.ContainsKey(property.Group))
        {
            // Rejects group keys equal to a key of PropertyGroupMapper.InternalToPublicMapping;
            // the tab is still loaded afterwards, so a reserved name can also produce the
            // missing-group error.
            context.AddError(
                $"The property group '{property.Group}' matches a reserved name.",
                $"{context.Path}.group",
                null,
                "InvalidPropertyGroup");
        }

        // Load the tab (group).
        internalProperty.Tab = _tabDefinitionRepository.Load(_propertyGroupMapper.MapToInternalKey(property.Group));

        // Append a validation error if the tab (group) couldn't be found.
        if (null == internalProperty.Tab && !string.Equals(property.Group, DefaultPropertyGroup, StringComparison.OrdinalIgnoreCase))
        {
            // A null tab is tolerated only for the default group, compared case-insensitively, so
            // 'content' without a tab passes while any other unknown key is reported.
            context.AddError(
                $"The property group '{property.Group}' does not match an existing group.",
                $"{context.Path}.group",
                null,
                "InvalidPropertyGroup");
        }

        // Map miscellaneous properties.
        internalProperty.EditCaption = property.DisplayName.EmptyToNull();
        internalProperty.HelpText = property.Description.EmptyToNull();
        internalProperty.LanguageSpecific = property.IsLocalized;
        internalProperty.Required = property.IsRequired;
        internalProperty.FieldOrder = property.SortOrder;
        // Runs after Type and Kind are set because MapToInternalIndexingType checks indexability
        // on the already updated internal property.
        internalProperty.IndexingType = MapToInternalIndexingType(context);
        // Only Hidden turns the edit UI off; every other display mode leaves it on.
        internalProperty.DisplayEditUI = property.DisplayMode != PropertyDisplayMode.Hidden;
    }

    /// <summary>
    /// Translates the public enum member by member, then checks the result against the internal
    /// property. Errors are recorded, but the mapped value, including the sentinel, is still
    /// returned and assigned by the caller.
    /// </summary>
    private IndexingType MapToInternalIndexingType(ContentTypePropertyMappingContext context)
    {
        var property = context.Internal;

        IndexingType indexingType = context.Public.IndexingType switch
        {
            Contracts.V1.Content.IndexingType.Default => IndexingType.Default,
            Contracts.V1.Content.IndexingType.Disabled => IndexingType.Disabled,
            Contracts.V1.Content.IndexingType.Queryable => IndexingType.Queryable,
            Contracts.V1.Content.IndexingType.Searchable => IndexingType.Searchable,
            _ => InvalidIndexingType
        };

        // The unknown-value error takes precedence, so the indexability check runs only for
        // recognized values.
        if (indexingType == InvalidIndexingType)
        {
            context.AddError(
                $"The property indexing type '{context.Public.IndexingType}' is not a known indexing type.",
                $"{context.Path}.indexingType",
                null,
                "InvalidPropertyIndexingType");
        }
        else if (!property.IsIndexable() && indexingType is not IndexingType.Default and not IndexingType.Disabled)
        {
            // Default and Disabled are accepted on any property; Queryable or Searchable are
            // reported when IsIndexable returns false for the internal property.
            context.AddError(
                $"Setting 'IndexingType.{indexingType}' is not allowed on property of type '{context.Public.Type}'. 'IndexingType' should be applied to primitive properties.",
                $"{context.Path}.indexingType",
                null,
                "InvalidPropertyIndexingType");
        }

        return indexingType;
    }

    /// <summary>
    /// Maps properties from their public (incoming) enumerated type/format representations
    /// to their internal/CMS representations as a combined struct info which can be applied separately.
    /// If unsuccessful, general errors will be appended to the validation context.
    /// </summary>
    /// <param name="typeInfo">A copy of the ContentType Type, Format, ItemType, and ItemFormat properties.</param>
    /// <param name="context">The validation context.</param>
    /// <returns>
    /// A struct instance representing the combined type information to be applied to the PropertyDefinition instance.
    /// </returns>
    private InternalPropertyTypeInfo MapToInternalType(
        PropertyTypeInfo typeInfo,
        ContentTypePropertyMappingContext context)
    {
        // The ?? chain stops at the first non-null result, so order decides precedence: a format
        // of 'categorization' is claimed by the special mapper before the standard mapper could
        // try it as a type name. The last mapper is non-nullable and returns default on failure,
        // which MapToInternal treats as the signal to stop.
        InternalPropertyTypeInfo internalPropertyTypeInfo =
            // Handle categories, link collections and content areas.
            MapToInternalSpecialType(typeInfo) ??
            // Handle component and component array (using contentType).
            MapToInternalComponentType(typeInfo, context) ??
            // Handle standard list types.
            MapToInternalStandardListType(typeInfo) ??
            // Standard types.
            MapToInternalStandardType(typeInfo, context);

        return internalPropertyTypeInfo;
    }

    /// <summary>
    /// Checks the top-level format against the property type and the item type, and for arrays also
    /// checks the item format against the item type.
    /// </summary>
    private void ValidateFormat(ContentTypePropertyMappingContext context, PropertyTypeInfo typeInfo)
    {
        // Null or empty formats are skipped. A known format must have the same DataType, and if it
        // declares an ItemType that must equal the one passed in; e.g. a format registered for
        // arrays of String, used on an array of Integer, passes the first check and fails the
        // second.
        static void ValidateFormat(ContentTypePropertyMappingContext context, IPropertyFormatFacade facade, string? format, string path, PropertyDataType dataType, PropertyDataType itemType = default)
        {
            if (string.IsNullOrEmpty(format)) return;

            // Waits synchronously on the async lookup because this mapping path is synchronous.
            PropertyFormat? propertyFormat = facade.GetAsync(format, true).GetAwaiter().GetResult();
            if (propertyFormat == null)
            {
                context.AddError(
                    $"The property format '{format}' does not match an existing format.",
                    path,
                    null,
                    "InvalidPropertyFormat");
            }
            else
            {
                // Only one mismatch error is recorded per format, because the item type check sits
                // in the else branch.
                if (propertyFormat.DataType != dataType)
                {
                    context.AddError(
                        $"The property format '{format}' cannot be used on properties of type '{dataType}'. It is only valid for properties of type '{propertyFormat.DataType}'.",
                        path,
                        null,
                        "InvalidPropertyFormat");
                }
                else if (propertyFormat.ItemType != default && propertyFormat.ItemType != itemType)
                {
                    context.AddError(
                        $"The property format '{format}' cannot be used on properties of type 'array' and item type '{itemType}'. It is only valid for properties of type 'array' and item type '{propertyFormat.ItemType}'.",
                        path,
                        null,
                        "InvalidPropertyFormat");
                }
            }
        }

        // The property's own item type is passed so array formats that pin an item type are
        // checked against it.
        ValidateFormat(context, _propertyFormatFacade, typeInfo.Format, $"{context.Path}.format", typeInfo.Type, typeInfo.ItemType);

        if (typeInfo.Type == PropertyDataType.Array)
        {
            // No item type is passed for item formats, so only formats whose ItemType is default
            // can pass here.
            ValidateFormat(context, _propertyFormatFacade, typeInfo.ItemFormat, $"{context.PropertyOrItemsPath}.format", typeInfo.ItemType);
        }
    }

    /// <summary>
    /// Copies the type fields so the mappers read one value instead of walking the public property
    /// and its optional Items.
    /// </summary>
    private static PropertyTypeInfo GetTypeInfo(ContentTypeProperty property)
    {
        return new(
            property.Type,
            property.Format,
            property.Items?.Type ?? default,
            property.Items?.Format,
            property.ContentType,
            property.Items?.ContentType);
    }

    /// <summary>
    /// Outcome of resolving a component content type; default, with both members null, means an
    /// error was already recorded.
    /// </summary>
    private record struct ComponentDefinitionType(PropertyDefinitionType? DefinitionType, ContentTypeReference? ComponentReference);

    /// <summary>
    /// Type and format of a property plus an item pair for arrays; for non-arrays the item fields
    /// stay default or null.
    /// </summary>
    internal record struct PropertyTypeInfo(PropertyDataType Type = default, string Format = "", PropertyDataType ItemType = default, string? ItemFormat = null, string ContentType = "", string? ItemContentType = null);

    /// <summary>
    /// Creates a data structure to hold the internal type information of a property.
    /// </summary>
    /// <param name="Type">The internal property type.</param>
    /// <param name="Kind">The internal property kind.</param>
    /// <param name="ItemTypeReference">A reference to the (internal) content type (usually block or section) pointed to.</param>
    internal record struct InternalPropertyTypeInfo(PropertyDefinitionType Type, PropertyDefinitionKind Kind = null!, ContentTypeReference? ItemTypeReference = null);

    /// <summary>
    /// Handles mapping of non-standard types to their internal PropertyDefinitionType.
    /// </summary>
    ///  <param name="typeInfo"></param>
    /// <returns>The corresponding PropertyDefinitionType or null.</returns>
    private InternalPropertyTypeInfo? MapToInternalSpecialType(PropertyTypeInfo typeInfo)
    {
        // Format is tested first, so any non-empty format skips the content-area branch, and an
        // array of Content that carries a format falls through to the later mappers.
        if (typeInfo.Format is { Length: > 0 })
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(typeInfo.Format, "categorization"))
            {
                // Both format names are matched case-insensitively and give Value kind regardless
                // of the public Type.
                return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyCategory)), PropertyDefinitionKind.Value);
            }

            if (StringComparer.OrdinalIgnoreCase.Equals(typeInfo.Format, "LinkCollection"))
            {
                return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyLinkCollection)), PropertyDefinitionKind.Value);
            }
        }
        else if (typeInfo.Type == PropertyDataType.Array && typeInfo.ItemType == PropertyDataType.Content)
        {
            // An array of Content with no format becomes one content area value rather than a
            // List, matching how MapToPublicSpecialType emits PropertyContentArea.
            return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyContentArea)), PropertyDefinitionKind.Value);
        }

        return null;
    }

    /// <summary>
    /// Handles list type conversions not defined in 'MapToInternalType'.
    /// </summary>
    /// <param name="typeInfo"></param>
    /// <returns>A valid list PropertyDefinitionType or null.</returns>
    private InternalPropertyTypeInfo? MapToInternalStandardListType(
        PropertyTypeInfo typeInfo)
    {
        // Array of Link becomes a List-kind PropertyLinkItem; PropertyLinkCollection is produced
        // only through the 'LinkCollection' format in MapToInternalSpecialType.
        if (typeInfo.Type == PropertyDataType.Array && typeInfo.ItemType == PropertyDataType.Link)
        {
            return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyLinkItem)), PropertyDefinitionKind.List);
        }

        return null;
    }

    /// <summary>
    /// Handles all standard type conversions, which are then validated further.
    /// </summary>
    /// <param name="typeInfo"></param>
    /// <param name="context"></param>
    /// <returns>A valid PropertyDefinitionType or null.</returns>
    private InternalPropertyTypeInfo MapToInternalStandardType(PropertyTypeInfo typeInfo,
        ContentTypePropertyMappingContext context)
    {
        // Stays null unless a ContentReference property or item names a content type.
        ContentTypeReference? contentReference = null;

        // For arrays, a format that names a definition type wins and returns Value kind; e.g.
        // Array with format 'selectMany' resolves here to PropertyCheckBoxList.
        if (typeInfo.Type is PropertyDataType.Array)
        {
            // string? allows byte/short strings as type and format
            string? typeString = typeInfo.Format;
            if (!string.IsNullOrEmpty(typeString))
            {
                // Check if the format matches one of the `PropertyX` classes.
                var providedDefinitionType = LoadPropertyDefinitionTypeByName(typeString);

                if (providedDefinitionType is not null)
                {
                    return new(providedDefinitionType, PropertyDefinitionKind.Value);
                }
            }

            // Only ContentReference items are checked for a content type; an empty item content
            // type leaves the reference null and is not an error.
            if (typeInfo.ItemType == PropertyDataType.ContentReference)
            {
                typeString = typeInfo.ItemContentType;

                // Verify that the content type or reference exists.
                if (typeString is { Length: > 0 })
                {
                    // LoadFromBatchOrRepository first matches the batch by public key,
                    // case-insensitively, and uses its UpdatedInternalType, falling back to the
                    // loader when no entry matches or that type is null, so a type defined in the
                    // same request can be referenced.
                    var contentType = LoadFromBatchOrRepository(typeString, context);

                    if (null == contentType!)
                    {
                        context.AddError(
                            $"The content type '{typeString}' does not exist.",
                            $"{context.PropertyOrItemsPath}.contentType",
                            null,
                            "InvalidContentType");
                        // default tells MapToInternal to stop; the error already points at the
                        // items' content type.
                        return default;
                    }

                    contentReference = contentType.ToReference();
                }
            }

            // Item type and item format pick the element definition type; the result is List kind
            // with the optional reference.
            var definitionType = MapToPropertyDefinitionType(context, typeInfo.ItemType, typeInfo.ItemFormat);

            if (null == definitionType)
            {
                return default;
            }

            return new(definitionType, PropertyDefinitionKind.List, contentReference);
        }

        // A single ContentReference resolves its content type the same way as the array branch,
        // but reports at the property's own path.
        if (typeInfo.Type is PropertyDataType.ContentReference)
        {
            string? typeString = typeInfo.ContentType;

            // Verify that the content type or reference exists.
            if (typeString is { Length: > 0 })
            {
                var contentType = LoadFromBatchOrRepository(typeString, context);

                if (null == contentType!)
                {
                    context.AddError(
                        $"The content type '{typeString}' does not exist.",
                        $"{context.Path}.contentType",
                        null,
                        "InvalidContentType");

                    return default;
                }

                contentReference = contentType.ToReference();
            }
        }

        // Simple property type, Type === ItemType
        var propertyDefinitionType = MapToPropertyDefinitionType(context, typeInfo.Type, typeInfo.Format);

        // Null means MapToPropertyDefinitionType has already recorded an unknown-type error.
        if (null == propertyDefinitionType)
        {
            return default;
        }

        return new(propertyDefinitionType, PropertyDefinitionKind.Value, contentReference);
    }

    /// <summary>
    /// Handles component standard and list conversions.
    /// </summary>
    /// <param name="typeInfo"></param>
    /// <param name="context"></param>
    /// <returns>A Component PropertyDefinitionType or null.</returns>
    private InternalPropertyTypeInfo? MapToInternalComponentType(
        PropertyTypeInfo typeInfo,
        ContentTypePropertyMappingContext context)
    {
        // Returns a value for every Component and every array of Component, so the later mappers
        // never see those types.
        if (typeInfo.Type is PropertyDataType.Component)
        {
            var (definitionType, definitionReference) = LoadComponentDefinitionType(typeInfo.ContentType, context);
            // Kind is Value for a single component and List for an array of them. A load error
            // is already recorded on the context and gives default, which stops the mapping.
            return definitionType is null ? default(InternalPropertyTypeInfo) : new(definitionType, PropertyDefinitionKind.Value, definitionReference);
        }

        if (typeInfo is { Type: PropertyDataType.Array, ItemType: PropertyDataType.Component })
        {
            var (definitionType, definitionReference) = LoadComponentDefinitionType(typeInfo.ItemContentType, context);
            return definitionType is null ? default(InternalPropertyTypeInfo) : new(definitionType, PropertyDefinitionKind.List, definitionReference);
        }

        return null;
    }

    /// <summary>
    /// Loads a property definition type by the format name or, failing that, from the data type.
    /// </summary>
    private PropertyDefinitionType? MapToPropertyDefinitionType(ContentTypePropertyMappingContext context, PropertyDataType dataType, string? format)
    {
        // Tries a name lookup on the format first, then the data type switch, so a named type
        // overrides the data type default.
        PropertyDefinitionType? definitionType;

        if (!string.IsNullOrEmpty(format))
        {
            // LoadPropertyDefinitionTypeByName lowercases the name only to match three aliases;
            // other names are compared case-insensitively against each definition type's Name,
            // first match wins. E.g. String with format 'shortString' yields PropertyString
            // instead of PropertyLongString.
            var typeByName = LoadPropertyDefinitionTypeByName(format);

            if (null != typeByName)
            {
                return typeByName;
            }
        }

        // Handle standard types from the switch.
        definitionType = dataType switch
        {
            PropertyDataType.String => _propertyDefinitionTypeRepository.Load(typeof(PropertyLongString))!,
            PropertyDataType.DateTime => _propertyDefinitionTypeRepository.Load(typeof(PropertyDate))!,
            PropertyDataType.Boolean => _propertyDefinitionTypeRepository.Load(typeof(PropertyBoolean))!,
            PropertyDataType.Integer => _propertyDefinitionTypeRepository.Load(typeof(PropertyNumber))!,
            PropertyDataType.Float => _propertyDefinitionTypeRepository.Load(typeof(PropertyFloatNumber))!,
            PropertyDataType.ContentReference => _propertyDefinitionTypeRepository.Load(typeof(PropertyContentReference))!,
            PropertyDataType.Content => _propertyDefinitionTypeRepository.Load(typeof(PropertyContentAreaItem))!,
            PropertyDataType.Url => _propertyDefinitionTypeRepository.Load(typeof(PropertyUrl))!,
            PropertyDataType.Link => _propertyDefinitionTypeRepository.Load(typeof(PropertyLinkItem))!,
            PropertyDataType.RichText => _propertyDefinitionTypeRepository.Load(typeof(PropertyXhtmlString))!,
            PropertyDataType.Json => _propertyDefinitionTypeRepository.Load(typeof(PropertyJsonString))!,
            _ => null
        };

        // Add the dataType value to the validation context
        if (null == definitionType)
        {
            // Reached for data types absent from the switch, such as Array or Component, when no
            // earlier mapper claimed them.
            context.AddModelError($"The property type '{dataType}' is not a known type.", $"{context.PropertyOrItemsPath}.type");
        }

        return definitionType;
    }

    /// <summary>
    /// Requires a non-empty key that resolves, through the batch or the loader, to a content type
    /// with a Block base.
    /// </summary>
    private ComponentDefinitionType LoadComponentDefinitionType(string? contentType, ContentTypePropertyMappingContext context)
    {
        if (string.IsNullOrEmpty(contentType))
        {
            context.AddModelError("A component property must include a content type.",
                $"{context.PropertyOrItemsPath}.contentType");

            return default;
        }

        var componentContentType = LoadFromBatchOrRepository(contentType, context);

        // The comparison also fails on null, so a missing content type and a non-block type give
        // the same error.
        if (componentContentType?.Base != ContentTypeBase.Block)
        {
            context.AddError(
                $"The content type '{contentType}' cannot be used as a component property content type.",
                $"{context.PropertyOrItemsPath}.contentType",
                null,
                "InvalidContentType");

            return default;
        }

        // Every component shares the single Block definition type; which component it is comes
        // from the returned reference.
        return new(_propertyDefinitionTypeRepository.Load(EPiServer.Core.PropertyDataType.Block)!, componentContentType.ToReference());
    }

    /// <summary>
    /// Loads an EPiServer property definition type by its incoming name as the format.
    /// </summary>
    private PropertyDefinitionType? LoadPropertyDefinitionTypeByName(string name)
    {
        // Normalizes the 'upper camel case' or 'lower camel case' strings to match the type `"Name"` property.
        // Map Special case conversions to PropertyDefinitionType
        return name.ToLowerInvariant() switch
        {
            "shortstring" => _propertyDefinitionTypeRepository.Load(typeof(PropertyString))!, // string PropertyData
            "selectone" => _propertyDefinitionTypeRepository.Load(typeof(PropertyDropDownList))!,
            "selectmany" => _propertyDefinitionTypeRepository.Load(typeof(PropertyCheckBoxList))!,
            _ =>
                _propertyDefinitionTypeRepository.List().FirstOrDefault(x =>
                    StringComparer.OrdinalIgnoreCase.Equals(x.Name, name))
        };
    }

    #region MapToPublic

    /// <summary>
    /// Returns null for system properties, so callers must skip null results. Type, format and
    /// content-type names come from MapToPublicType; the other fields are copied one by one, and
    /// settings and then validations are mapped last because they read what was already set.
    /// </summary>
    public ContentTypeProperty MapToPublic( PropertyDefinition internalProperty, Type? serverModelType )
    {
        PropertyTypeInfo typeInfo = MapToPublicType(internalProperty);

        var contentTypeProperty = CreateContentTypeProperty(typeInfo);

        if (contentTypeProperty == null || this.IsSystemProperty(internalProperty))
        {
            return null!;
        }

        // strings
        contentTypeProperty.Format = !string.IsNullOrEmpty(typeInfo.Format) ? typeInfo.Format : string.Empty;
        // Item format is normalized only for arrays that have Items.
        if (contentTypeProperty.Type == PropertyDataType.Array && contentTypeProperty.Items != null)
        {
            contentTypeProperty.Items.Format = !string.IsNullOrEmpty(typeInfo.ItemFormat) ? typeInfo.ItemFormat : string.Empty;
        }

        contentTypeProperty.Description = internalProperty.HelpText ?? string.Empty;
        contentTypeProperty.DisplayName = internalProperty.EditCaption ?? string.Empty;

        // booleans
        contentTypeProperty.IsLocalized = internalProperty.LanguageSpecific;
        contentTypeProperty.IsRequired = internalProperty.Required;

        // remap the technical tab name back to group key
        contentTypeProperty.Group = _propertyGroupMapper.MapToPublicKey(internalProperty.Tab.Name ?? string.Empty);

        // FieldOrder and SortOrder carry the same number in both directions.
        contentTypeProperty.SortOrder = internalProperty.FieldOrder;
        // Converts by member name, so every non-default internal value needs a public member with
        // the same name or Enum.Parse throws; e.g. Searchable becomes the string 'Searchable' and
        // parses to the public Searchable. Default maps to the public default.
        contentTypeProperty.IndexingType = internalProperty.IndexingType != IndexingType.Default ? (Contracts.V1.Content.IndexingType)Enum.Parse(typeof(Contracts.V1.Content.IndexingType), internalProperty.IndexingType.ToString()) : default;
        // Hidden only when the edit UI is off, mirroring the inward mapping.
        contentTypeProperty.DisplayMode = !internalProperty.DisplayEditUI ? PropertyDisplayMode.Hidden : default;

        // settings require these properties to be set
        _settingsMapper.MapToPublic(contentTypeProperty, internalProperty);

        // validations depend on settings
        if (null == serverModelType)
        {
            // internal validations processed from settings
            _validationSettingsMapper.MapToPublic(contentTypeProperty, internalProperty);
        }
        else
        {
            // server-model validations processed from settings+attributes
            _validationSettingsMapper.MapToPublic(contentTypeProperty, serverModelType, internalProperty.Name);
        }

        return contentTypeProperty;
    }

    /// <summary>
    /// True only when a runtime property model exists for this definition and carries
    /// SystemPropertyAttribute; a property with no runtime model counts as non-system.
    /// </summary>
    private bool IsSystemProperty(PropertyDefinition propertyDefinition)
    {
        RuntimeModel.PropertyDefinitionModel? definitionModel = _contentTypeModelRepository.GetPropertyModel(propertyDefinition.ContentTypeID, propertyDefinition);
        return null != definitionModel && definitionModel.Attributes.AttributeExist<SystemPropertyAttribute>();
    }

    /// <summary>
    /// Resolves a public type and format for a specified internal property, including resolving special or aliased (i.e. SelectMany) types.
    /// </summary>
    /// <returns></returns>
    private PropertyTypeInfo MapToPublicType(PropertyDefinition propertyDefinition)
    {
        // Starts with a type change to public, then applies kind-affecting changes.
        PropertyTypeInfo publicType = MapToPublicType(propertyDefinition.Type, propertyDefinition.Kind);

        // Names are filled after the kind adjustment, so a List puts the name in ItemContentType
        // and a Value in ContentType; an unknown GUID leaves the item name null but the top-level
        // name empty.
        if (propertyDefinition.ItemTypeReference is not null)
        {
            var contentType = _epiContentTypeLoader.GetContentType(propertyDefinition.ItemTypeReference.GUID);

            if (propertyDefinition.Kind == PropertyDefinitionKind.List)
            {
                publicType.ItemContentType = contentType?.Name;
            }
            else
            {
                publicType.ContentType = contentType?.Name ?? string.Empty;
            }
        }

        return publicType;
    }

    /// <summary>
    /// Resolves a public type and format for a specified internal property type, including resolving special or aliased (i.e. SelectMany) types.
    /// </summary>
    /// <param name="propertyDefinitionType"></param>
    /// <returns></returns>
    internal static PropertyTypeInfo MapToPublicType(PropertyDefinitionType propertyDefinitionType)
    {
        // Passes no kind, so the List wrapping in the other overload never applies.
        return MapToPublicType(propertyDefinitionType, null);
    }

    /// <summary>
    /// Resolves a public type and format for a specified internal property type, including applying a property kind (i.e., PropertyDefinition.Kind) adjustment.
    /// </summary>
    /// <returns></returns>
    private static PropertyTypeInfo MapToPublicType(PropertyDefinitionType propertyDefinitionType, PropertyDefinitionKind? kind = null)
    {
        // Same first-non-null chain as the inward direction; the special checks come first so
        // types such as PropertyString or PropertyCheckBoxList keep their fixed formats before the
        // generic JSON or standard rules see them.
        PropertyTypeInfo typeInfo =
            // Handle string special cases first (specific categories, list types, etc.) because they might be mistaken
            // for JSON strings or objects.
            MapToPublicSpecialType(propertyDefinitionType) ??
            // JSON strings and lists.
            MapToPublicJsonType(propertyDefinitionType) ??
            // Component/list of components.
            MapToPublicComponentType(propertyDefinitionType) ??
            // Standard list.
            MapToPublicStandardListType(propertyDefinitionType) ??
            // Everything else.
            MapToPublicStandardType(propertyDefinitionType);

        // Adjust the complete type information for arrays.
        if (null != kind && kind == PropertyDefinitionKind.List && typeInfo.Type != PropertyDataType.Array)
        {
            // List kind wraps a non-array result into an array, moving its type, format and
            // content type to the item fields; e.g. PropertyLongString with List kind becomes
            // Array of String, and PropertyLinkItem becomes Array of Link, matching
            // MapToInternalStandardListType. Results already typed Array are returned unchanged.
            return new()
            {
                Type = PropertyDataType.Array,
                ItemType = typeInfo.Type,
                ItemContentType = typeInfo.ContentType,
                ItemFormat = typeInfo.Format
            };
        }

        return typeInfo;
    }

    /// <summary>
    /// Throws InvalidOperationException for any DataType not listed, so outward mapping of an
    /// unsupported internal type fails instead of recording an error.
    /// </summary>
    private static PropertyDataType MapToPublicDataType(PropertyDefinitionType pdt)
    {
        // LongString splits by definition type: PropertyUrl and its subclasses give Url, then
        // exact matches give Content, Link or RichText, and anything else String. Json defers to
        // MapToPublicJsonType.
        return pdt.DataType switch
        {
            EPiServer.Core.PropertyDataType.Boolean => PropertyDataType.Boolean,
            EPiServer.Core.PropertyDataType.Number => PropertyDataType.Integer,
            EPiServer.Core.PropertyDataType.FloatNumber => PropertyDataType.Float,
            EPiServer.Core.PropertyDataType.Date => PropertyDataType.DateTime,
            EPiServer.Core.PropertyDataType.Json => MapToPublicJsonType(pdt)?.Type ?? PropertyDataType.String,
            EPiServer.Core.PropertyDataType.PageType or EPiServer.Core.PropertyDataType.String => PropertyDataType.String,
            EPiServer.Core.PropertyDataType.LongString => pdt.DefinitionType.IsAssignableTo(typeof(PropertyUrl))
                    ? PropertyDataType.Url
                : pdt.DefinitionType == typeof(PropertyContentAreaItem)
                    ? PropertyDataType.Content
                : pdt.DefinitionType == typeof(PropertyLinkItem)
                    ? PropertyDataType.Link
                : pdt.DefinitionType == typeof(PropertyXhtmlString)
                    ? PropertyDataType.RichText
                : PropertyDataType.String,
            EPiServer.Core.PropertyDataType.PageReference or EPiServer.Core.PropertyDataType.ContentReference => PropertyDataType.ContentReference,
            EPiServer.Core.PropertyDataType.Block => PropertyDataType.Component,
            EPiServer.Core.PropertyDataType.Category => PropertyDataType.Array,
            _ => throw new InvalidOperationException($"The PropertyDefinitionType DataType had an unknown value '{pdt.DataType}'.")
        };
    }

    /// <summary>
    /// Handles 'PropertyX':'X[]' conversions which are not explicitly handled.
    /// </summary>
    /// <param name="pdt"></param>
    /// <returns>A public PropertyTypeInfo or null.</returns>
    private static PropertyTypeInfo? MapToPublicStandardListType(PropertyDefinitionType pdt)
    {
        // Gives an Array of Link with empty format for PropertyLinkCollection, otherwise null.
        return pdt.DefinitionType == typeof(PropertyLinkCollection)
            ? new(PropertyDataType.Array, string.Empty, PropertyDataType.Link)
            : null;
    }

    /// <summary>
    /// All standard de-facto properties should be mapped here with their output format.
    /// Types implemented by a custom plugin should have their `Name` property returned as their type.
    /// The 'Name' uses the UpperCamelCase format typical of server-side properties, and therefore most custom types.
    /// Clients will need to convert the value as needed.
    /// </summary>
    /// <param name="pdt"></param>
    /// <returns></returns>
    private static PropertyTypeInfo MapToPublicStandardType(PropertyDefinitionType pdt)
    {
        // The data type is computed for every type; StandardTypes only decides whether a format is
        // added.
        var pdType = MapToPublicDataType(pdt);

        // Check if the property type is one of the core 'standard' types.
        if (StandardTypes.Contains(pdt.DefinitionType))
        {
            // Standard types need no format because the inward data type switch maps each of them
            // back from the data type alone.
            return new(pdType);
        }

        // Assume that custom types require specification of the non-standard type (format).
        return new() { Type = pdType, Format = pdt.Name };
    }

    /// <summary>
    /// Converts from the PropertyX definition type to the public/external type and format.
    /// </summary>
    /// <returns>If the definition type is not recognized as a special type, returns null.</returns>
    private static PropertyTypeInfo? MapToPublicSpecialType(PropertyDefinitionType pdt)
    {
        // Plain string
        if (pdt.DefinitionType == typeof(PropertyString))
        {
            // These formats round-trip through the aliases in LoadPropertyDefinitionTypeByName,
            // which compares lowercase; e.g. 'shortString' maps back to PropertyString.
            return new(PropertyDataType.String, "shortString");
        }

        // Content area
        if (pdt.DefinitionType == typeof(PropertyContentArea))
        {
            // Matches the empty-format Array of Content branch in MapToInternalSpecialType.
            return new(PropertyDataType.Array, string.Empty) { ItemType = PropertyDataType.Content };
        }

        // Select one
        if (pdt.DefinitionType == typeof(PropertyDropDownList))
        {
            // A single-select stays a String with format 'selectOne', which the inward alias maps
            // back to PropertyDropDownList.
            return new(PropertyDataType.String, "selectOne");
        }

        // Select (many) checkbox list
        if (pdt.DefinitionType == typeof(PropertyCheckBoxList))
        {
            // The format sits on the property, not on the items; inward, Array with format
            // 'selectMany' is resolved by MapToInternalStandardType's name lookup to
            // PropertyCheckBoxList with Value kind.
            return new(PropertyDataType.Array, string.Empty) { ItemType = PropertyDataType.String, Format = "selectMany" };
        }

        // Multiple-value property
        if (pdt.DefinitionType.IsAssignableTo(typeof(PropertyMultipleValue)))
        {
            // Checked after the exact select types, so anything matched earlier keeps its fixed
            // format; any other type assignable to PropertyMultipleValue becomes a string array
            // named by its Name.
            return new(PropertyDataType.Array, string.Empty) { ItemType = PropertyDataType.String, Format = pdt.Name };
        }

        // Category
        if (pdt.DefinitionType == typeof(PropertyCategory))
        {
            // Integer items with format 'categorization', which MapToInternalSpecialType maps back
            // to PropertyCategory.
            return new(PropertyDataType.Array, string.Empty) { ItemType = PropertyDataType.Integer, Format = "categorization" };
        }

        // Link collection
        if (pdt.DefinitionType == typeof(PropertyLinkCollection))
        {
            // Uses the type's Name as the format; inward, MapToInternalSpecialType recognizes only
            // 'LinkCollection', case-insensitively, so the round trip depends on that Name.
            return new(PropertyDataType.Array, string.Empty) { ItemType = PropertyDataType.Link, Format = pdt.Name };
        }

        return null;
    }

    /// <summary>
    /// Returns null for non-JSON data types and a value for every JSON one: known list types become
    /// arrays with their Name as format, PropertyJsonString becomes plain Json, and other JSON
    /// types keep their Name as format.
    /// </summary>
    private static PropertyTypeInfo? MapToPublicJsonType(PropertyDefinitionType pdt)
    {
        // Only JSON-based types are handled here.
        if (pdt.DataType != EPiServer.Core.PropertyDataType.Json)
        {
            return null;
        }

        if (pdt.DefinitionType == typeof(PropertyStringList))
        {
            return new(PropertyDataType.Array, pdt.Name, PropertyDataType.String);
        }

        if (pdt.DefinitionType == typeof(PropertyIntegerList))
        {
            return new(PropertyDataType.Array, pdt.Name, PropertyDataType.Integer);
        }

        if (pdt.DefinitionType == typeof(PropertyDateList))
        {
            return new(PropertyDataType.Array, pdt.Name, PropertyDataType.DateTime);
        }

        if (pdt.DefinitionType == typeof(PropertyDoubleList))
        {
            return new(PropertyDataType.Array, pdt.Name, PropertyDataType.Float);
        }

        if (pdt.DefinitionType == typeof(PropertyContentReferenceList))
        {
            return new(PropertyDataType.Array, pdt.Name, PropertyDataType.ContentReference);
        }

        return pdt.DefinitionType == typeof(PropertyJsonString)
            // No further conversion is applied to the JSON string.
            ? new(PropertyDataType.Json)
            // Custom/plugin properties that still use JSON strings.
            : new(PropertyDataType.Json, pdt.Name);
    }

    private static PropertyTypeInfo? MapToPublicComponentType(PropertyDefinitionType pdt)
    {
        // Only the type is set here; the component's content-type name is filled later from
        // ItemTypeReference.
        return pdt.DataType == EPiServer.Core.PropertyDataType.Block
            ? new(PropertyDataType.Component)
            : null;
    }

    /// <summary>
    /// Gets a content type by key from the batch or the (cached) type loader. If the type doesn't exist in either,
    /// returns null.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private ContentType? LoadFromBatchOrRepository(string key, ContentTypePropertyMappingContext context)
    {
        // If the type is defined in the type import request batch, use it.
        return context.ContentTypeBatch.FirstOrDefault(c => c.PublicType.Key.Equals(key, StringComparison.OrdinalIgnoreCase))?.UpdatedInternalType
               // If not in the batch, load it from the repository/cache and return it.
               ?? _epiContentTypeLoader.GetContentType(key, true);
    }

    /// <summary>
    /// Items is created only when the item type is non-default; null content types and item formats
    /// become empty strings.
    /// </summary>
    private static ContentTypeProperty CreateContentTypeProperty(PropertyTypeInfo typeInfo)
    {
        ContentTypeProperty contentTypeProperty = new()
        {
            Type = typeInfo.Type,
            Format = typeInfo.Format,
            ContentType = typeInfo.ContentType ?? string.Empty,
            Items = typeInfo.ItemType == default
                ? null
                : new ArrayItem
                {
                    Type = typeInfo.ItemType,
                    Format = typeInfo.ItemFormat ?? string.Empty,
                    ContentType = typeInfo.ItemContentType ?? string.Empty,
                }
        };
        return contentTypeProperty;
    }
    #endregion
}
