/*
 * Publishes a multiple-value property, stored as one comma-separated string, as a list of strings,
 * and joins the list back into one string on write.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class MultipleValueConverter : PropertyConverter<PropertyMultipleValue, string, IList<string>>
{
    private const char ValueSeperator = ',';
    public override string GetInternalValue(PropertyMultipleValue propertyData, PropertyMappingContext context)
    {
        return propertyData.String;
    }

    public override void SetInternalValue(PropertyMultipleValue propertyData, string internalValue)
    {
        propertyData.String = internalValue;
    }

    public override string ToInternal(IList<string> publicValue, PropertyMappingContext mappingContext)
    {
        // Values are joined without escaping: ["a","b"] becomes "a,b", and an empty list becomes
        // an empty string.
        return string.Join(ValueSeperator, publicValue);
    }

    public override IList<string> ToPublic(string internalValue, PropertyMappingContext mappingContext)
    {
        // Split gives one item per comma-separated segment, so "a,b" yields two items and an empty
        // string yields one empty item. A value never set gives an empty list.
        return internalValue?.Split(ValueSeperator) ?? [];
    }

    public override bool IsValueConverter => false;
}
