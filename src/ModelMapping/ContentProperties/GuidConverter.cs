/*
 * Maps GUID properties to a public string, parsing on the way in and formatting on the way out.
 */
using EPiServer.SpecializedProperties;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class GuidConverter : PropertyConverter<PropertyGuid, System.Guid, string>
{
    public override Guid GetInternalValue(PropertyGuid propertyData, PropertyMappingContext context)
    {
        // An unset GUID reads as Guid.Empty rather than null.
        return propertyData.Guid.GetValueOrDefault();
    }

    public override void SetInternalValue(PropertyGuid propertyData, Guid internalValue)
    {
        propertyData.Guid = internalValue;
    }

    public override Guid ToInternal(string publicValue, PropertyMappingContext mappingContext)
    {
        // Guid.Parse throws FormatException for text that is not a GUID, not the
        // InvalidModelException the other converters raise.
        return System.Guid.Parse(publicValue);
    }

    public override string ToPublic(Guid internalValue, PropertyMappingContext mappingContext)
    {
        // ToString produces the hyphenated 32-digit form.
        return internalValue.ToString();
    }
}
