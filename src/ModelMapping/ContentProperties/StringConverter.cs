/*
 * Passes plain-text property values through unchanged in both directions, reading and writing the
 * PropertyString's String value, so a null stored string reaches the public form as null and back
 * again.
 */
using EPiServer.Core;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class StringConverter : PropertyConverter<PropertyString, string, string>
{
    public override string GetInternalValue(PropertyString propertyData, PropertyMappingContext context) => propertyData.String;

    public override string? ToInternal(string publicValue, PropertyMappingContext mappingContext) => publicValue;

    public override void SetInternalValue(PropertyString propertyData, string? internalValue) => propertyData.String = internalValue;

    public override string? ToPublic(string? internalValue, PropertyMappingContext mappingContext) => internalValue;
}
