/*
 * Stores JSON property values as raw JSON text and publishes them as parsed JsonElement values. On
 * write, string-typed properties take the text directly, while other value types are written as a
 * long-string record through the CMS property value converter for the property class; reading
 * mirrors this. ToInternal accepts only JSON objects and arrays and turns null or undefined into
 * null. ToPublic parses the stored text, logging a warning and returning null when it is not valid
 * JSON.
 */
using EPiServer.Core;
using EPiServer.DataAccess.Internal;
using Dalnonix.Cms.Service.V1.Problems;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal sealed class JsonStringConverter(PropertyValueConverterFactory propertyValueConverterFactory, ILogger<JsonStringConverter> logger) :
    PropertyConverter<PropertyJson, object?, JsonElement?>
{
    private readonly ILogger<JsonStringConverter> _logger = logger;
    private readonly PropertyValueConverterFactory _propertyValueConverterFactory = propertyValueConverterFactory;

    public override void SetInternalValue(PropertyJson propertyData, object? internalValue)
    {
        if (propertyData.PropertyValueType == typeof(string))
        {
            // strings are stored as strings, which are compatible with json values.
            propertyData.Value = internalValue;
        }
        else // Un-supported types are are stored as serialized json values
        {
            var converter = _propertyValueConverterFactory.Get(propertyData.GetType());
            // internalValue must be a string or null here; the cast throws InvalidCastException
            // for anything else.
            converter.SetValue(propertyData, new PropertyDataRecord { LongString = (string?)internalValue }, new PropertyValueConverterContext());
        }

    }

    public override object? ToInternal(JsonElement? publicValue, PropertyMappingContext mappingContext)
    {
        // A missing element, a JSON null and an undefined value all clear the property by
        // returning null.
        if (!publicValue.HasValue)
        {
            return null;
        }

        var val = publicValue.GetValueOrDefault();
        if (val.ValueKind == JsonValueKind.Undefined || val.ValueKind == JsonValueKind.Null)
        {
            return null;
        }

        // Scalars are rejected: a public value of 42 reports type 'number', and true reports
        // 'bool'.
        if (val.ValueKind != JsonValueKind.Object && val.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidModelException($"The JSON property does not support value of type '{MapJsonValueKind(val.ValueKind)}'. It only supports a JSON object or array value.", mappingContext.Key);
        }

        // GetRawText keeps the element's original text, including its formatting.
        return val.GetRawText();
    }

    /// <summary>
    /// Maps the JSON kind to the word used in error messages; other kinds are lower-cased, so
    /// String becomes 'string'.
    /// </summary>
    private static string MapJsonValueKind(JsonValueKind kind) => kind switch
    {
        JsonValueKind.Undefined => "null",
        JsonValueKind.True or JsonValueKind.False => "bool",
        JsonValueKind.Null => "null",
        _ => kind.ToString().ToLowerInvariant(),
    };

    public override JsonElement? ToPublic(object? internalValue, PropertyMappingContext mappingContext)
    {
        // The value is read from the property on the context rather than from internalValue, so
        // callers may pass any value.
        var p = mappingContext.CurrentProperty;

        string jsonString;
        if (p.PropertyValueType == typeof(string)) // strings are stored as strings, others as serialized json strings
        {
            // A plain stored string such as hello is not valid JSON, so it reaches the warning
            // path and publishes as null.
            jsonString = p.Value?.ToString() ?? "";
        }
        else
        {
            var converter = _propertyValueConverterFactory.Get(p.GetType());
            jsonString = converter.GetValue(p, new PropertyValueConverterContext()).LongString;
        }

        return ToJsonElement(jsonString, mappingContext);
    }

    private JsonElement? ToJsonElement(string? jsonString, PropertyMappingContext mappingContext)
    {
        // An unset value, stored as no string at all, publishes as null.
        if (jsonString is null)
        {
            return null;
        }
        try
        {
            using var doc = JsonDocument.Parse(jsonString);
            // The element is cloned because the document is disposed when this block ends, and an
            // element of a disposed document cannot be read.
            return doc.RootElement.Clone();
        }
        catch (JsonException)
        {
            // An empty stored value also ends here, since parsing an empty string throws
            // JsonException.
            _logger.InvalidJsonValue(jsonString, mappingContext.Key);
            return null;
        }
    }
}

internal static partial class JsonStringConverterExtensions
{
    /// <summary>
    /// Source-generated warning, logged when stored text cannot be parsed as JSON.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "The value '{jsonValue}' of property '{propertyName}' is not a valid JSON.")]
    public static partial void InvalidJsonValue(this ILogger<JsonStringConverter> logger, string jsonValue, string propertyName);
}
