/*
 * Maps integer number properties to a public int without changing the value.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class NumberConverter : PropertyConverter<PropertyNumber, int, int>
{
    public override int GetInternalValue(PropertyNumber propertyData, PropertyMappingContext context)
    {
        // An unset number reads as 0, the same as a stored zero.
        return propertyData.Number.GetValueOrDefault();
    }

    public override void SetInternalValue(PropertyNumber propertyData, int internalValue)
    {
        propertyData.Number = internalValue;
    }

    public override int ToInternal(int publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override int ToPublic(int internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
