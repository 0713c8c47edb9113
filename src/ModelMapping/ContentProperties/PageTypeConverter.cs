/*
 * Converts page type properties between the stored numeric type ID and a public string form, using
 * ContentTypeMapper in both directions. Both sides are nullable, and an absent value on either
 * side maps to null without calling the mapper.
 */
using EPiServer.Core;
using Dalnonix.Cms.Service.V1.Content.Services;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class PageTypeConverter : PropertyConverter<PropertyPageType, int?, string?>
{
    private readonly ContentTypeMapper _contentTypeMapper;

    public PageTypeConverter(ContentTypeMapper contentTypeMapper)
    {
        _contentTypeMapper = contentTypeMapper;
    }
    public override int? GetInternalValue(PropertyPageType propertyData, PropertyMappingContext context)
    {
        return propertyData.PageTypeID;
    }

    public override void SetInternalValue(PropertyPageType propertyData, int? internalValue)
    {
        propertyData.PageTypeID = internalValue;
    }

    public override int? ToInternal(string? publicValue, PropertyMappingContext mappingContext)
    {
        // Both null and an empty string clear the page type; any other text is passed to the
        // mapper.
        return !string.IsNullOrEmpty(publicValue) ?
            _contentTypeMapper.MapToInternal(publicValue) :
            null;
    }

    public override string? ToPublic(int? internalValue, PropertyMappingContext mappingContext)
    {
        // A missing ID publishes as null; otherwise the mapper supplies the public form.
        return !internalValue.HasValue ? null :
            _contentTypeMapper.MapToPublic(internalValue.Value);
    }
}
