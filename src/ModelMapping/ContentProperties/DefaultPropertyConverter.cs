/*
 * Fallback converter for any property without a dedicated one. Values pass through unchanged in
 * both directions; the property is read with SaveData and written with LoadData.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
internal class DefaultPropertyConverter : PropertyConverter<PropertyData, object, object>
{
    public override object GetInternalValue(PropertyData propertyData, PropertyMappingContext context)
    {
        // SaveData gives the property's storable form, which becomes the internal value as is.
        return propertyData.SaveData();
    }

    public override object ToInternal(object publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override void SetInternalValue(PropertyData propertyData, object internalValue)
    {
        propertyData.LoadData(internalValue);
    }

    public override object ToPublic(object internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
