/*
 * Translates content sources between the public contract and the CMS content source model. The
 * inward mapping checks the base type and key format, collecting both errors before it gives up.
 * It then builds the model, finds the content type from the source type name, and stores the
 * display name and key mappings in a dictionary under fixed names. The outward mapping reads those
 * entries back and requires the stored content type to still exist. Key formats are converted both
 * ways, and unknown values are rejected.
 */
using EPiServer.ContentSources;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Problems;
using PropertyMappings = EPiServer.ContentSources.PropertyMappings;

namespace Dalnonix.Cms.Service.V1.Content.ContentSources;

internal class ContentSourceMapper
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly ContentBaseTypeMapper _contentBaseTypeMapper;

    /// <summary>
    /// These are the dictionary names for the key and display name mappings. MapToPublic reads a
    /// missing entry as null.
    /// </summary>
    public const string IdProperty = "Id";
    public const string NameProperty = "Name";

    public ContentSourceMapper(IContentTypeRepository contentTypeRepository, ContentBaseTypeMapper contentBaseTypeMapper)
    {
        _contentTypeRepository = contentTypeRepository;
        _contentBaseTypeMapper = contentBaseTypeMapper;
    }

    public bool MapToInternal(MappingContext<ContentSource, ContentSourceModel> context)
    {
        var publicContentSource = context.Public;
        var baseType = _contentBaseTypeMapper.MapToInternal(publicContentSource.BaseType);
        if (baseType == ContentTypeBase.Undefined)
        {
            context.AddModelError("Content base type is not defined.", "baseType");
        }
        // Both checks run before returning, so the caller gets every problem at once.
        if (!MapKeyFormatToInternal(publicContentSource.PropertyMappings.KeyFormat, out var keyFormat))
        {
            context.AddModelError("The valid key formats are 'digits', 'digitsWithHyphens', 'digitsWithHyphensAndBraces', 'digitsWithHyphensAndParentheses' or 'digitsWithThreeHyphens'. Specify 'undefined' for non UUID base string ids.",
                "propertyMappings.keyFormat");
        }
        if (context.HasProblems)
        {
            return false;
        }
        // A blank key gets a new resource key. The content type is loaded by the source type with
        // a leading underscore (SourceType Product loads _Product), and ContentTypeGuid is null
        // when no such type exists. KeyFormat is null when the public format was absent.
        context.Internal = new ContentSourceModel
        {
            KeyFormat = keyFormat!,
            Key = !string.IsNullOrWhiteSpace(publicContentSource.Key) ? publicContentSource.Key : ResourceKey.New(),
            SourceKey = publicContentSource.SourceKey,
            SourceType = publicContentSource.SourceType,
            Type = publicContentSource.Type,
            DisplayName = publicContentSource.DisplayName,
            PropertyMappings = new Dictionary<string, string>(),
            ContentTypeBase = baseType,
            ContentTypeGuid = _contentTypeRepository.Load($"_{publicContentSource.SourceType}")?.GUID
        };

        // Empty mappings are left out of the dictionary instead of being stored as empty strings.
        if (!string.IsNullOrEmpty(publicContentSource.PropertyMappings.DisplayName))
        {
            context.Internal.PropertyMappings.Add(NameProperty, publicContentSource.PropertyMappings.DisplayName);
        }
        if (!string.IsNullOrEmpty(publicContentSource.PropertyMappings.Key))
        {
            context.Internal.PropertyMappings.Add(IdProperty, publicContentSource.PropertyMappings.Key);
        }

        return true;
    }

    public ContentSource MapToPublic(ContentSourceModel epiContentSource)
    {
        // ContentTypeGuid must be set. The public base type is taken from the loaded content type,
        // not from the model, and a missing content type is reported as an invalid model on
        // sourceType.
        var contentType = _contentTypeRepository.Load(epiContentSource.ContentTypeGuid!.Value)
                          ?? throw new InvalidModelException($"There is no content type in cms with id '{epiContentSource.ContentTypeGuid}'.", "sourceType");
        epiContentSource.PropertyMappings.TryGetValue(IdProperty, out var key);
        epiContentSource.PropertyMappings.TryGetValue(NameProperty, out var displayName);
        // A missing display name falls back to the key, missing dates become their default value,
        // and missing users become empty strings.
        return new ContentSource
        {
            Key = epiContentSource.Key,
            DisplayName = epiContentSource.DisplayName ?? epiContentSource.Key,
            SourceKey = epiContentSource.SourceKey,
            SourceType = epiContentSource.SourceType,
            Type = epiContentSource.Type,
            BaseType = _contentBaseTypeMapper.MapToPublic(contentType.Base),
            PropertyMappings = new Contracts.V1.Content.PropertyMappings
            {
                Key = key,
                DisplayName = displayName,
                KeyFormat = MapGuidFormatToPublic(epiContentSource.KeyFormat)
            },
            Created = epiContentSource.Created.GetValueOrDefault(),
            CreatedBy = epiContentSource.CreatedBy ?? string.Empty,
            LastModified = epiContentSource.Saved.GetValueOrDefault(),
            LastModifiedBy = epiContentSource.SavedBy ?? string.Empty
        };
    }

    /// <summary>
    /// Formats are compared ignoring case, so a stored format that differs only in casing still
    /// maps. Null stays null, and any other value throws NotSupportedException.
    /// </summary>
    private static KeyFormat? MapGuidFormatToPublic(GuidFormat? gf)
    {
        return gf switch
        {
            null => null,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.Digits) => KeyFormat.Digits,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.DigitsWithHyphens) => KeyFormat.DigitsWithHyphens,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.DigitsWithHyphensAndBraces) => KeyFormat.DigitsWithHyphensAndBraces,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.DigitsWithHyphensAndParentheses) => KeyFormat.DigitsWithHyphensAndParentheses,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.DigitsWithThreeHyphens) => KeyFormat.DigitsWithThreeHyphens,
            _ when GuidFormatComparer.IgnoreCasing.Equals(gf, GuidFormat.Undefined) => KeyFormat.Undefined,
            _ => throw new NotSupportedException($"Internal guid format '{gf}' is not supported in API.")
        };
    }

    /// <summary>
    /// Returns true with a null output when no format is given, and true for every known value. An
    /// unnamed enum value, such as one cast from an out-of-range number, returns false.
    /// </summary>
    private static bool MapKeyFormatToInternal(KeyFormat? publicFormat, out GuidFormat? internalFormat)
    {
        if (!publicFormat.HasValue)
        {
            internalFormat = null;
            return true;
        }
        internalFormat = publicFormat switch
        {
            KeyFormat.Digits => GuidFormat.Digits,
            KeyFormat.DigitsWithHyphens => GuidFormat.DigitsWithHyphens,
            KeyFormat.DigitsWithHyphensAndBraces => GuidFormat.DigitsWithHyphensAndBraces,
            KeyFormat.DigitsWithHyphensAndParentheses => GuidFormat.DigitsWithHyphensAndParentheses,
            KeyFormat.DigitsWithThreeHyphens => GuidFormat.DigitsWithThreeHyphens,
            KeyFormat.Undefined => GuidFormat.Undefined,
            _ => null
        };
        return internalFormat is not null;
    }
}
