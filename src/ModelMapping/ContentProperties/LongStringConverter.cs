/*
 * Maps long string properties to a public string unchanged, reading and writing the property's
 * LongString directly instead of its Value.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class LongStringConverter : PropertyConverter<PropertyLongString, string, string>
{
    public override string GetInternalValue(PropertyLongString propertyData, PropertyMappingContext context)
    {
        return propertyData.LongString;
    }

    /// <summary>
    /// Identity mapping, with no trimming or length check at this point.
    /// </summary>
    public override string ToInternal(string publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override void SetInternalValue(PropertyLongString propertyData, string internalValue)
    {
        propertyData.LongString = internalValue;
    }

    public override string ToPublic(string internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
