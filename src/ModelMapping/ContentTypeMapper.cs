/*
 * Translates content types between the CMS's stored ContentType and the API's ContentType model,
 * in both directions. Reading builds the public model from the stored type, its availability
 * setting and its property definitions, and takes the latest save time among these and the
 * property validation settings as LastModified. Writing fills a writable clone, or a new type,
 * with scalar fields, composition behaviors, contracts, the ACL, properties and then availability.
 * Unresolved references are recorded as model errors on the shared mapping context instead of
 * being thrown. Types whose GUID is in SystemContentTypes.Hidden are treated as missing in every
 * lookup.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;
using EPiServer.Security;
using EPiServer.Validation;
using EPiServer.VisualBuilder.InternalAbstractions;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.Problems;
using System.Reflection;
using System.Text.Json;
using CompositionBehavior = Dalnonix.Cms.Contracts.V1.Content.CompositionBehavior;
using ContentType = EPiServer.DataAbstraction.ContentType;
using PublicModel = Dalnonix.Cms.Contracts.V1.Content;
using AccessLevel = EPiServer.Security.AccessLevel;
using AccessControlEntry = EPiServer.Security.AccessControlEntry;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class ContentTypeMapper
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly ContentTypeAvailabilityService _availabilityService;
    private readonly IContentTypeModelRepository _contentTypeModelRepository;
    private readonly ContentTypePropertyMapper _propertyMapper;
    private readonly ContentBaseTypeMapper _contentBaseTypeMapper;
    private readonly AccessControlListMapper _accessControlListMapper;
    private readonly IPropertyValidationSettingsRepository _propertyValidationSettingsRepository;
    private readonly CompositionBehaviorProvider _compositionBehaviorProvider;

    /// <summary>
    /// A MayContainTypes list holding only this symbol means any child type is allowed; it maps to
    /// and from Availability.All.
    /// </summary>
    const string WildcardSymbol = "*";
    private static readonly string[] WildcardArray = [WildcardSymbol];
    private static readonly AccessLevel DefaultAccessLevel = AccessLevel.Create;
    /// <summary>
    /// An ACL that grants Everyone Create access; a stored ACL equal to it is shown publicly as
    /// null access rights, so the default is left out of the API model.
    /// </summary>
    private static readonly AccessControlList DefaultAcl = new() { new AccessControlEntry(EveryoneRole.RoleName, DefaultAccessLevel) };

    public ContentTypeMapper(IContentTypeRepository contentTypeRepository, ContentTypeAvailabilityService availabilityService, IContentTypeModelRepository contentTypeModelRepository, ContentTypePropertyMapper propertyMapper, ContentBaseTypeMapper contentBaseTypeMapper, AccessControlListMapper accessControlListMapper, IPropertyValidationSettingsRepository propertyValidationSettingsRepository, CompositionBehaviorProvider compositionBehaviorProvider)
    {
        _contentTypeRepository = contentTypeRepository;
        _availabilityService = availabilityService;
        _contentTypeModelRepository = contentTypeModelRepository;
        _propertyMapper = propertyMapper;
        _contentBaseTypeMapper = contentBaseTypeMapper;
        _accessControlListMapper = accessControlListMapper;
        _propertyValidationSettingsRepository = propertyValidationSettingsRepository;
        _compositionBehaviorProvider = compositionBehaviorProvider;
    }

    /// <summary>
    /// Returns the key for an ID, or an empty string when the type is missing or hidden, so unknown
    /// IDs never throw here.
    /// </summary>
    public string MapToPublic(int contentTypeID)
    {
        ContentType? internalType = _contentTypeRepository.Load(contentTypeID);
        return internalType is null || SystemContentTypes.Hidden.Contains(internalType.GUID) ? string.Empty : internalType.Name;
    }

    /// <summary>
    /// A null or empty key maps to ID 0. A non-empty key that does not load, or that loads a hidden
    /// type, throws InvalidContentTypeException instead.
    /// </summary>
    public int MapToInternal(string? key)
    {
        if (key is not { Length: > 0 })
            return 0;

        ContentType? internalType = _contentTypeRepository.Load(key);
        if (internalType is null || SystemContentTypes.Hidden.Contains(internalType.GUID))
            throw new InvalidContentTypeException($"Unable to find a content type '{key}'. Please ensure that the provided content type key matches an existing content type.");

        return internalType.ID;
    }

    public PublicModel.ContentType MapToPublic(ContentType internalType)
    {
        // The availability setting is read once and used both for LastModified and for
        // MayContainTypes.
        AvailableSetting? availableSetting = _availabilityService.GetSetting(internalType.Name);
        DateTimeOffset lastModified = CalculateLastModified(internalType, availableSetting);
        PublicModel.ContentType result = new()
        {
            Key = internalType.Name,
            BaseType = _contentBaseTypeMapper.MapToPublic(internalType.Base)
        };

        // An empty display name falls back to the key, so the public DisplayName is never empty.
        result.DisplayName = string.IsNullOrEmpty(internalType.DisplayName) ? internalType.Name : internalType.DisplayName;
        result.Description = internalType.Description ?? string.Empty;
        result.Source = GetContentTypeSource(internalType);
        result.SortOrder = internalType.SortOrder;
        // A missing creation time becomes DateTimeOffset.MinValue rather than null.
        result.Created = internalType.Created?.ToTimeStamp() ?? DateTimeOffset.MinValue;
        result.CreatedBy = internalType.CreatedBy ?? string.Empty;
        result.LastModified = lastModified;
        result.LastModifiedBy = internalType.SavedBy ?? string.Empty;
        result.MayContainTypes = MapToPublicAvailability(availableSetting);
        result.MediaFileExtensions = GetMediaFileExtensions(internalType, internalType.ModelType);

        // GetCanonical throws when a stored behavior has no canonical name, so one unsupported
        // behavior fails the whole read.
        result.CompositionBehaviors = [.. internalType.CompositionBehaviors.Select(c => MapCompositionBehaviorToPublic(c))];
        result.Contracts = MapToPublicContracts(internalType.Contracts);
        result.IsContract = internalType.IsContract;
        result.AccessRights = MapAclToPublic(internalType.ACL);
        // Only types whose source is "_server" pass their model class to the property mapper;
        // others pass null. A null result from the mapper leaves that property out of the public
        // map.
        bool isServerModel = result.Source == "_server";
        foreach (PropertyDefinition prototype in internalType.PropertyDefinitions)
        {
            ContentTypeProperty? publicProperty = _propertyMapper.MapToPublic(prototype, isServerModel ? internalType.ModelType : null);
            if (publicProperty is not null)
                result.Properties.Add(prototype.Name, publicProperty);
        }

        return result;
    }

    /// <summary>
    /// A null ACL and an ACL equal to DefaultAcl both map to null.
    /// </summary>
    private List<SecurityIdentity>? MapAclToPublic(AccessControlList? internalAcl)
    {
        return internalAcl is null || internalAcl.Equals(DefaultAcl)
            ? null
            : _accessControlListMapper.MapToPublicAccessList(internalAcl);
    }

    /// <summary>
    /// Takes the maximum of the type's save time, the availability setting's save time, each
    /// property's save time and each of that property's validation settings; missing times count as
    /// MinValue. For example, a type saved at 10:00 with one validation setting saved at 11:30
    /// reports 11:30.
    /// </summary>
    private DateTimeOffset CalculateLastModified(ContentType internalType, AvailableSetting? availableSetting)
    {
        static DateTimeOffset GetMaxLastModified(DateTimeOffset current, DateTime? saved)
        {
            DateTimeOffset timestamped = saved?.ToTimeStamp() ?? DateTimeOffset.MinValue;
            return timestamped > current ? timestamped : current;
        }

        DateTimeOffset result = internalType.Saved?.ToTimeStamp() ?? DateTimeOffset.MinValue;
        result = GetMaxLastModified(result, availableSetting?.Saved);
        foreach (PropertyDefinition prototype in internalType.PropertyDefinitions)
        {
            result = GetMaxLastModified(result, prototype.Saved);
            foreach (IPropertyValidationSettings validationSettings in _propertyValidationSettingsRepository.List(prototype))
            {
                result = GetMaxLastModified(result, validationSettings.Saved);
            }
        }

        return result;
    }

    /// <summary>
    /// A null setting, All, or Undefined with no names gives ["*"], and None gives an empty list.
    /// Undefined with names and Specific list the allowed names, silently dropping ones that do not
    /// load or are hidden, whereas the write path reports such keys as errors.
    /// </summary>
    internal List<string> MapToPublicAvailability(AvailableSetting? availableSetting)
    {
        if (availableSetting is null)
            return new List<string>(WildcardArray);

        switch (availableSetting.Availability)
        {
            case Availability.Undefined when availableSetting.AllowedContentTypeNames.Count == 0:
            case Availability.All: { return new List<string>(WildcardArray); }
            case Availability.None: { return new(); }
        }

        List<string> result = new();
        foreach (string typeKey in availableSetting.AllowedContentTypeNames)
        {
            ContentType? contentType = _contentTypeRepository.Load(typeKey);
            if (contentType == null)
            {
                continue;
            }

            if (SystemContentTypes.Hidden.Contains(contentType.GUID))
                continue;

            result.Add(contentType.Name);
        }

        return result;
    }

    /// <summary>
    /// Returns false when any step recorded a problem. Every step still runs, so all errors are
    /// gathered in one pass. An existing type is replaced on the context by its writable clone. A
    /// new type gets a fresh GUID and the public key as its name, and takes Undefined as its base
    /// type when none is given.
    /// </summary>
    public bool MapToInternal(ContentTypeMappingContext context)
    {
        context.Internal = context.Internal?.CreateWritableClone() ?? new ContentType
        {
            GUID = Guid.NewGuid(),
            Name = context.Public.Key,
            Base = _contentBaseTypeMapper.MapToInternal(context.Public.BaseType ?? ContentBaseType.Undefined)
        };

        // Empty public strings are stored as null through EmptyToNull.
        context.Internal.DisplayName = context.Public.DisplayName.EmptyToNull();
        context.Internal.Description = context.Public.Description.EmptyToNull();
        context.Internal.SortOrder = context.Public.SortOrder;
        context.Internal.SupportedMediaExtensions = context.Public.MediaFileExtensions.ToArray();
        context.Internal.CompositionBehaviors = MapCompositionBehaviorsToInternal(context);
        context.Internal.Contracts = MapToInternalContracts(context);
        context.Internal.IsContract = context.Public.IsContract;
        // IsAvailable is always set to the inverse of IsContract.
        context.Internal.IsAvailable = !context.Internal.IsContract;

        // Null access rights clear the ACL. Otherwise a new ACL is filled by the ACL mapper, with
        // Create passed as DefaultAccessLevel and errors reported under "accessRights".
        if (context.Public.AccessRights is null)
        {
            context.Internal.ACL = null;
        }
        else
        {
            context.Internal.ACL = new AccessControlList();
            SecurityIdentityListMappingContext subContext = new(context, "accessRights")
            {
                Public = context.Public.AccessRights.ToList(),
                Internal = context.Internal.ACL,
                DefaultAccessLevel = DefaultAccessLevel
            };

            _accessControlListMapper.MapToInternal(subContext);
        }

        MapPropertiesToInternal(context);

        MapToInternalAvailability(context);

        return !context.CausedProblems;
    }

    /// <summary>
    /// The result goes to context.InternalAvailability, not onto the content type. An empty list
    /// gives None, exactly ["*"] gives All, and anything else gives Specific; in a longer list such
    /// as ["*", "A"], "*" is handled as an ordinary key.
    /// </summary>
    private void MapToInternalAvailability(ContentTypeMappingContext context)
    {
        AvailableSetting availableSetting = new()
        {
            Availability = context.Public.MayContainTypes switch
            {
                { Count: 0 } => Availability.None,
                { Count: 1 } when context.Public.MayContainTypes.Single() == WildcardSymbol => Availability.All,
                _ => Availability.Specific
            }
        };

        if (availableSetting.Availability == Availability.Specific)
        {
            foreach (string contentTypeKey in context.Public.MayContainTypes)
            {
                // A self-reference is accepted without a repository lookup, since a new type does
                // not exist in storage yet.
                if (StringComparer.OrdinalIgnoreCase.Equals(contentTypeKey, context.Public.Key))
                {
                    availableSetting.AllowedContentTypeNames.Add(contentTypeKey);
                    continue;
                }

                // Accounting for mutual references *within* batch
                if (context.CurrentBatch.Any(x => x.PublicType.Key.Equals(contentTypeKey, StringComparison.OrdinalIgnoreCase)))
                {
                    availableSetting.AllowedContentTypeNames.Add(contentTypeKey);
                    continue;
                }

                ContentType? referenceType = _contentTypeRepository.Load(contentTypeKey);
                if (referenceType is null || SystemContentTypes.Hidden.Contains(referenceType.GUID))
                {
                    // An unresolved key is reported under "mayContainTypes" and skipped, so the
                    // remaining keys are still processed.
                    context.AddModelError($"'{nameof(context.Public.MayContainTypes)}' contains a content type with key '{contentTypeKey}' that could not be found.", "mayContainTypes");
                    continue;
                }

                // Keys resolved from the repository are stored under the loaded type's Name, while
                // self and batch keys are stored as given.
                availableSetting.AllowedContentTypeNames.Add(referenceType.Name);
            }
        }
        context.InternalAvailability = availableSetting;
    }

    /// <summary>
    /// Removal runs only for stored types with an ID above 0. Stored properties missing from the
    /// public map are removed unless their property model carries SystemPropertyAttribute.
    /// </summary>
    private void MapPropertiesToInternal(ContentTypeMappingContext context)
    {
        switch (context)
        {
            case { Public: { Properties: var publicProperties }, Internal.ID: > 0 and var contentTypeId }:
                // ToList takes a snapshot, because the loop removes items from the same collection
                // it iterates.
                foreach (PropertyDefinition propertyDefinition in context.Internal.PropertyDefinitions.Where(p => !publicProperties.ContainsKey(p.Name)).ToList())
                {
                    if (_contentTypeModelRepository.GetPropertyModel(contentTypeId, propertyDefinition)?.Attributes.AttributeExist<SystemPropertyAttribute>() is not true)
                        context.Internal.PropertyDefinitions.Remove(propertyDefinition);
                }
                break;
        }

        // Each public property is matched case-insensitively to an existing definition or added as
        // a new one. It is then handed to the property mapper with the error path
        // "properties.{key}".
        foreach ((string key, ContentTypeProperty publicProperty) in context.Public.Properties)
        {
            // Find the current value, if any
            PropertyDefinition? internalProperty = context.Internal.PropertyDefinitions.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
            if (internalProperty == null)
            {
                internalProperty = new PropertyDefinition
                {
                    Name = key,
                    ContentTypeID = context.Internal.ID
                };
                context.Internal.PropertyDefinitions.Add(internalProperty);
            }

            ContentTypePropertyMappingContext subContext = new(context, $"properties.{key}")
            {
                Key = key,
                Public = publicProperty,
                Internal = internalProperty,
                ContentType = context.Public
            };

            _propertyMapper.MapToInternal(subContext);
        }
    }

    /// <summary>
    /// Returns "_system" for GUIDs in SystemContentTypes.All, otherwise the stored Source,
    /// otherwise "_server" when a model class exists, and otherwise an empty string.
    /// </summary>
    internal static string GetContentTypeSource(ContentType internalType)
    {
        if (SystemContentTypes.All.Contains(internalType.GUID))
            return "_system";

        // track source of other types
        if (!string.IsNullOrEmpty(internalType.Source))
            return internalType.Source;

        // return code-first content type, if applicable
        return internalType.ModelType is not null ? "_server" : string.Empty;
    }

    /// <summary>
    /// Stored extensions win. Only when none are stored are they read from MediaDescriptorAttribute
    /// on the model class, with leading dots trimmed and duplicates removed case-insensitively,
    /// keeping the first: ".JPG" and "jpg" become ["JPG"].
    /// </summary>
    private static List<string> GetMediaFileExtensions(ContentType internalType, Type? serverModelType)
    {
        List<string> result = internalType.SupportedMediaExtensions.ToList();
        return result.Count == 0 && serverModelType is not null
            ? serverModelType
                .GetCustomAttributes<MediaDescriptorAttribute>()
                .SelectMany(x => x.Extensions)
                .Select(x => x.TrimStart('.'))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
            : result;
    }

    private CompositionBehavior MapCompositionBehaviorToPublic(EPiServer.DataAbstraction.CompositionBehavior c)
    {
        string canonical = _compositionBehaviorProvider.GetCanonical(c.ToString()) ?? throw new InvalidOperationException($"Internal composition behavior '{c}' is not supported in API.");
        // The canonical name goes through the camel-case naming policy, so "AbcDef" becomes
        // "abcDef", and is then cast to the public CompositionBehavior.
        return (CompositionBehavior)JsonNamingPolicy.CamelCase.ConvertName(canonical);
    }

    /// <summary>
    /// Unsupported public behaviors are reported under "compositionBehaviors" and skipped, so the
    /// result can be shorter than the input.
    /// </summary>
    private List<EPiServer.DataAbstraction.CompositionBehavior> MapCompositionBehaviorsToInternal(ContentTypeMappingContext context)
    {
        List<EPiServer.DataAbstraction.CompositionBehavior> result = new();
        foreach (CompositionBehavior c in context.Public.CompositionBehaviors)
        {
            string? canonical = _compositionBehaviorProvider.GetCanonical(c.ToString());
            if (canonical is null)
            {
                context.AddModelError($"Composition behavior '{c}' is not supported.", "compositionBehaviors");
                continue;
            }

            result.Add(new EPiServer.DataAbstraction.CompositionBehavior(canonical));
        }

        return result;
    }

    /// <summary>
    /// Resolves each contract by GUID and returns the names in stored order; a contract that no
    /// longer loads is left out.
    /// </summary>
    private List<string> MapToPublicContracts(IEnumerable<ContentTypeReference> contracts)
    {
        List<string> names = new();
        foreach (ContentTypeReference item in contracts)
        {
            ContentType? type = _contentTypeRepository.Load(item.GUID);
            if (type is not null)
            {
                names.Add(type.Name);
            }
        }

        return names;
    }

    private List<ContentTypeReference> MapToInternalContracts(ContentTypeMappingContext context)
    {
        List<ContentTypeReference> result = new();
        foreach (string contract in context.Public.Contracts)
        {
            // A type in the current batch takes precedence over the repository, and its GUID comes
            // from that entry's UpdatedInternalType. This lets a contract created in the same
            // batch be referenced before it is stored.
            ContentType? contractRef
                = context.CurrentBatch.FirstOrDefault(x => x.PublicType.Key.Equals(contract, StringComparison.OrdinalIgnoreCase))?.UpdatedInternalType
                    ?? _contentTypeRepository.Load(contract);

            if (contractRef is null || SystemContentTypes.Hidden.Contains(contractRef.GUID))
            {
                // An unknown or hidden contract is reported under "contracts" and skipped, so the
                // other contracts are still mapped.
                context.AddModelError($"Content type '{context.Public.Key}' references a contract named '{contract}' that could not be found", "contracts");
                continue;
            }

            result.Add(new ContentTypeReference(contractRef.GUID));
        }

        return result;
    }

}
