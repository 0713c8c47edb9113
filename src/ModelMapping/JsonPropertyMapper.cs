/*
 * Turns a content item's raw JSON property values into typed values based on its content type
 * definition, and records every problem as a model error on the OperationContext instead of
 * throwing. FromJsonAsync loads the content type, walks the properties and passes each JsonElement
 * to DeserializeJsonAsync, which dispatches on the declared data type. Arrays recurse once per
 * item, and component or content values recurse back into FromJsonAsync with the nested content
 * type. Each step extends a dotted error path such as "properties.teaser.value[2]". A failed
 * conversion yields null, so callers must check the context for errors.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ContentTypes;
using Dalnonix.Cms.Service.V1.Problems;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class JsonPropertyMapper
{
    /// <summary>
    /// This prefix matches the message System.Text.Json uses when a JSON token has the wrong type
    /// for the target. HandleJsonException compares messages against it.
    /// </summary>
    private const string ConvertErrorStart = "The JSON value could not be converted to ";
    private readonly IContentTypeFacade contentTypeFacade;
    /// <summary>
    /// This dictionary is used when content.Properties is null, so the loop simply runs zero times.
    /// It is never written to.
    /// </summary>
    private readonly Dictionary<string, PropertyData> _empty;

    public JsonPropertyMapper(IContentTypeFacade contentTypeFacade)
    {
        this.contentTypeFacade = contentTypeFacade;
        _empty = [];
        // The options default to the shared content serialization settings and are used by every
        // Deserialize call below.
        SerializerOptions = ContentSerialization.Options;
    }

    internal JsonSerializerOptions SerializerOptions { get; set; }

    /// <summary>
    /// Returns a new ContentData that carries over only Binding and the accepted properties. The
    /// input is not changed. If the content type cannot be loaded, one error is added and the
    /// result has no properties.
    /// </summary>
    public async Task<ContentData> FromJsonAsync(OperationContext context, string contentTypeKey, ContentData content, string currentPath)
    {
        ContentData deserialized = new() { Binding = content.Binding };

        var contentType = await contentTypeFacade.GetAsync(contentTypeKey);
        if (contentType is null)
        {
            context.AddModelError(
                $"Could not load content type with key '{contentTypeKey}'. Please ensure that the provided content type key matches an existing content type.",
                string.IsNullOrEmpty(contentTypeKey) ? "contentType" : $"{currentPath}.contentType");
            return deserialized;
        }

        // Example: an empty path becomes "properties", and "properties.hero.value" becomes
        // "properties.hero.value.properties".
        currentPath = string.IsNullOrEmpty(currentPath) ? "properties" : $"{currentPath}.properties";

        foreach ((var propertyName, var maybeProperty) in content.Properties ?? _empty)
        {
            // Values that are already typed (not a JsonElement) are copied unchanged, without
            // being checked against the content type. Null entries are dropped.
            if (maybeProperty?.Value is not JsonElement property)
            {
                if (maybeProperty?.Value is not null)
                {
                    deserialized.Properties[propertyName] = new() { Value = maybeProperty.Value };
                }
                continue;
            }
            // A JSON null is skipped silently, so the property is left out of the result with no
            // error.
            if (property.ValueKind is JsonValueKind.Null) continue;

            if (contentType.Properties.TryGetValue(propertyName, out var contentTypeProperty))
            {
                // Undefined covers a default JsonElement, which is skipped in the same way as
                // null.
                switch (property.ValueKind)
                {
                    case JsonValueKind.Undefined:
                    case JsonValueKind.Null:
                        continue;
                    default:

                        // The entry is added even when conversion fails. In that case its Value is
                        // null and the error sits on the context.
                        deserialized.Properties[propertyName] = new()
                        {
                            Value = await DeserializeJsonAsync(context, property, contentTypeProperty, $"{currentPath}.{propertyName}.value"),
                        };
                        break;
                }
            }
            else
            {
                // Unknown properties are reported and left out of the result. The loop goes on, so
                // every unknown name is reported.
                context.AddModelError($"Property '{propertyName}' is not defined on content type '{contentTypeKey}'", $"{currentPath}.{propertyName}");
            }
        }

        return deserialized;
    }

    /// <summary>
    /// Dispatches on the declared data type. InvalidOperationException (for example GetBoolean on a
    /// string), FormatException (for example GetInt32 on 1.5) and JsonException become model errors
    /// at currentPath, and null is returned. A data type with no case returns null without any
    /// error.
    /// </summary>
    private async Task<object?> DeserializeJsonAsync(OperationContext context, JsonElement jsonElement, ContentTypeProperty contentTypeProperty, string currentPath)
    {
        try
        {
            switch (contentTypeProperty.Type)
            {
                case PropertyDataType.Array:
                    // This assumes array properties always define Items. The list's element type
                    // comes from ResolveNetType, so Integer items give a List<int>.
                    var valueType = ResolveNetType(contentTypeProperty.Items!.Type);
                    var listType = typeof(List<>).MakeGenericType(valueType);

                    var list = Activator.CreateInstance(listType) as System.Collections.IList;
                    int index = 0;

                    // Create property for items with the corresponding values
                    var itemTypeProperty = new ContentTypeProperty
                    {
                        Type = contentTypeProperty.Items.Type,
                        ContentType = contentTypeProperty.Items.ContentType,
                        Format = contentTypeProperty.Items.Format
                    };

                    foreach (var item in jsonElement.EnumerateArray())
                    {
                        // Null items are reported and skipped, but index still advances so paths
                        // match JSON positions. For example, [1, null, 3] gives [1, 3] with an
                        // error at "...value[1]".
                        if (item.ValueKind != JsonValueKind.Null)
                        {
                            var result = await DeserializeJsonAsync(context, item, itemTypeProperty, $"{currentPath}[{index}]");
                            // A failed item is omitted, so the list can be shorter than the JSON
                            // array and is still returned. A Json item is kept as its JSON text.
                            if (result != null) // for non nullable value types
                            {
                                list!.Add(result is JsonElement json ? json.GetRawText() : result);
                            }
                        }
                        else
                        {
                            context.AddModelError($"Null entries are not allowed in array properties.", $"{currentPath}[{index}]");
                        }
                        index++;
                    }
                    return list;
                case PropertyDataType.String:
                    return jsonElement.GetString();

                case PropertyDataType.Json:
                    return jsonElement;

                case PropertyDataType.Url:
                    // An empty string gives null with no error, as the helper treats it as no URL.
                    return jsonElement.GetAndValidateUrl(context, currentPath);

                case PropertyDataType.Boolean:
                    return jsonElement.GetBoolean();

                case PropertyDataType.Integer:
                    return jsonElement.GetInt32();

                case PropertyDataType.Float:
                    return jsonElement.GetAndValidateDouble(context, currentPath);

                case PropertyDataType.DateTime:
                    // GetDateTimeOffset accepts only ISO 8601 strings. Anything else throws
                    // FormatException, which is reported at currentPath.
                    return jsonElement.GetDateTimeOffset();

                case PropertyDataType.ContentReference:
                    return ReadContentReference(context, jsonElement, currentPath);

                case PropertyDataType.Link:
                    return ReadLink(context, jsonElement, currentPath);

                case PropertyDataType.RichText:
                    return ReadRichText(context, jsonElement, currentPath);

                case PropertyDataType.Content:
                    return await ReadContentComponentAsync(context, jsonElement, currentPath);

                case PropertyDataType.Component:
                    // A component takes its content type from the property definition, while a
                    // content value names its own type inside the JSON object.
                    return await ReadComponentAsync(context, jsonElement, contentTypeProperty.ContentType!, currentPath);

                default: break;
            }
        }
        catch (Exception exception) when (exception is InvalidOperationException or FormatException)
        {
            context.AddModelError(exception.Message, currentPath);
        }
        catch (JsonException exception)
        {
            context.AddModelError(exception.Message, currentPath);
        }

        return null;
    }

    /// <summary>
    /// Like ReadRichText and ReadLink, this uses SerializerOptions and turns a JsonException into a
    /// model error through HandleJsonException, then returns null.
    /// </summary>
    private ContentReference? ReadContentReference(OperationContext context, JsonElement jsonElement, string currentPath)
    {
        try { return jsonElement.Deserialize<ContentReference>(SerializerOptions); }
        catch (JsonException ex)
        {
            HandleJsonException("Could not read value as 'ContentReference'. Expected content URI with format 'cms://content/<key>'.", context, currentPath, ex);
        }
        return null;
    }

    private RichText? ReadRichText(OperationContext context, JsonElement jsonElement, string currentPath)
    {
        try { return jsonElement.Deserialize<RichText>(SerializerOptions); }
        catch (JsonException ex)
        {
            HandleJsonException("Could not read value as 'RichText'. Expected object with an 'html' property.", context, currentPath, ex);
        }
        return null;
    }

    private Link? ReadLink(OperationContext context, JsonElement jsonElement, string currentPath)
    {
        try { return jsonElement.Deserialize<Link>(SerializerOptions); }
        catch (JsonException ex)
        {
            HandleJsonException("Could not read value as 'Link'.", context, currentPath, ex);
        }
        return null;
    }

    /// <summary>
    /// If deserialization fails, an empty ContentData is still passed on, so the content type check
    /// still runs. The result is then a ContentData with no properties, never null.
    /// </summary>
    private async Task<ContentData?> ReadComponentAsync(OperationContext context, JsonElement jsonElement, string contentType, string currentPath)
    {
        ContentData? temp = null;
        try { temp = jsonElement.Deserialize<ContentData>(SerializerOptions); }
        catch (JsonException ex)
        {
            HandleJsonException("Could not read value as 'component'. Expected object.", context, currentPath, ex);
        }

        // The nested properties get the path currentPath plus ".properties.<name>".
        return await FromJsonAsync(context, contentType, temp ?? new(), currentPath);
    }

    /// <summary>
    /// Deserializes the component, validates its annotations with errors prefixed by currentPath,
    /// and checks that it has either a reference or a content type. When both properties and a
    /// content type are present, it replaces the properties with typed values. The component is
    /// returned even when errors were recorded.
    /// </summary>
    private async Task<ContentComponent?> ReadContentComponentAsync(OperationContext context, JsonElement jsonElement, string currentPath)
    {
        ContentComponent? component = null;
        try { component = jsonElement.Deserialize<ContentComponent>(SerializerOptions); }
        catch (JsonException ex)
        {
            HandleJsonException("Could not read value as Content component. Expected object.", context, currentPath, ex);
        }

        // Reached when deserialization threw or the JSON was a literal null. Any error was already
        // recorded.
        if (component is null) return null;

        // Validate is not done as part of the JSON deserialization in the custom converter, so we need to do it here:
        if (!ModelValidator.Default.TryValidateModel(component, out List<ErrorDetail>? errors, new ModelValidationContext { MemberPrefix = currentPath }))
        {
            context.AddErrors(errors);
        }

        if (Contracts.V1.Content.ContentReference.IsNullOrEmpty(component.Reference) && string.IsNullOrEmpty(component.ContentType))
        {
            context.AddModelError($"A content component must have either 'reference' or 'contentType' and 'properties' set to a non null instance.", currentPath);
        }
        if (component.Properties != null && !string.IsNullOrEmpty(component.ContentType))
        {
            var temp = await FromJsonAsync(context, component.ContentType, component, currentPath);

            // Only Properties is replaced. Reference, ContentType and other members are kept as
            // deserialized.
            component.Properties = temp.Properties;
        }

        return component;
    }

    /// <summary>
    /// If the standard type-mismatch message refers to a path deeper than "$", the error is placed
    /// on that inner member. For example "$.html" under "properties.body.value" becomes
    /// "properties.body.value.html". Otherwise, an exception whose Source is "cms" keeps its own
    /// message, and any other exception gets the fallback text.
    /// </summary>
    private static void HandleJsonException(string fallbackMessage, OperationContext context, string currentPath, JsonException ex)
    {
        if (ex.Message.StartsWith(ConvertErrorStart, StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrEmpty(ex.Path) && ex.Path.Length > 1)
        {
            context.AddModelError($"The value did not match the expected type.", ex.ResolvePath(currentPath));
            return;
        }
        var message = "cms".Equals(ex.Source, StringComparison.OrdinalIgnoreCase) ? ex.Message : fallbackMessage;
        context.AddModelError(message, ex.ResolvePath(currentPath));
    }

    /// <summary>
    /// Used only to choose the element type of array lists. Data types that are not listed give a
    /// List&lt;object&gt;.
    /// </summary>
    private static Type ResolveNetType(PropertyDataType propertyDataType) =>
        propertyDataType switch
        {
            PropertyDataType.String => typeof(string),
            PropertyDataType.Json => typeof(string),
            PropertyDataType.Boolean => typeof(bool),
            PropertyDataType.Integer => typeof(int),
            PropertyDataType.Float => typeof(double),
            PropertyDataType.DateTime => typeof(DateTimeOffset),
            PropertyDataType.ContentReference => typeof(ContentReference),
            PropertyDataType.Link => typeof(Link),
            PropertyDataType.RichText => typeof(RichText),
            PropertyDataType.Content => typeof(ContentComponent),
            PropertyDataType.Component => typeof(ContentData),
            _ => typeof(object)
        };
}

internal static class JsonExtensions
{

    /// <summary>
    /// An infinite value adds an error but is still returned to the caller.
    /// </summary>
    public static double GetAndValidateDouble(this ref JsonElement element, OperationContext context, string currentPath)
    {
        var value = element.GetDouble();

        if (Double.IsInfinity(value)) context.AddModelError("value is out of range for a float value.", currentPath);

        return value;
    }
    public static Uri? GetAndValidateUrl(this ref JsonElement element, OperationContext context, string currentPath)
    {
        string? value = element.GetString();
        if (string.IsNullOrEmpty(value)) return null; // null or empty is considered as "no url"
        // RelativeOrAbsolute also accepts relative values such as "/about". Only strings that Uri
        // cannot parse at all are rejected.
        if (Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out var uri))
        {
            return uri;
        }

        context.AddModelError("value is not a valid URI.", currentPath);
        return null;
    }
}

internal static class JsonExceptionExtensions
{
    /// <summary>
    /// Every "$" in the path is replaced with currentPath. A path that is null or does not start
    /// with "$" falls back to currentPath itself.
    /// </summary>
    public static string ResolvePath(this JsonException exception, string currentPath)
    {
        if (exception.Path is null || !exception.Path.StartsWith("$", StringComparison.OrdinalIgnoreCase))
        {
            return currentPath;
        }
        return exception.Path.Replace("$", currentPath);
    }
}
