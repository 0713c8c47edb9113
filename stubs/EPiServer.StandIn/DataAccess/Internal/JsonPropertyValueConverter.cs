/*
 * Stand-in for the CMS framework: stores a property value as JSON text in the record's LongString,
 * serialized as the property's value type (web defaults: camelCase names, matched ignoring case).
 * A string value type is kept as the text itself.
 */
using System.Text.Json;
using EPiServer.Core;

namespace EPiServer.DataAccess.Internal;

public class JsonPropertyValueConverter : IPropertyValueConverter
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public void SetValue(PropertyData property, PropertyDataRecord record, PropertyValueConverterContext context)
    {
        property.Value = record.LongString is null || property.PropertyValueType == typeof(string)
            ? record.LongString
            : JsonSerializer.Deserialize(record.LongString, property.PropertyValueType, Options);
    }

    public PropertyDataRecord GetValue(PropertyData property, PropertyValueConverterContext context) => new()
    {
        LongString = property.Value is null or string
            ? (string?)property.Value
            : JsonSerializer.Serialize(property.Value, property.PropertyValueType, Options),
    };
}
