/*
 * Maps floating-point number properties to a public double without changing the value.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class FloatConverter : PropertyConverter<PropertyFloatNumber, double, double>
{
    public override double GetInternalValue(PropertyFloatNumber propertyData, PropertyMappingContext context)
    {
        // An unset number reads as 0, so a missing value and an explicit zero look the same to
        // callers.
        return propertyData.FloatNumber.GetValueOrDefault();
    }

    public override void SetInternalValue(PropertyFloatNumber propertyData, double internalValue)
    {
        propertyData.FloatNumber = internalValue;
    }

    public override double ToInternal(double publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override double ToPublic(double internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
