/*
 * Reads a JsonPatchModel<T> body as its raw JSON object (a merge patch for a typed resource must
 * be an object). A patch is only ever read.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal sealed class JsonPatchModelJsonConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Only closed JsonPatchModel&lt;T&gt; types match. The attribute on JsonPatchModel&lt;T&gt;
    /// sends each of them here.
    /// </summary>
    public override bool CanConvert(Type typeToConvert)
        => typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(JsonPatchModel<>);

    /// <summary>
    /// Makes the converter for the patch's own type argument: JsonPatchModel&lt;Page&gt; gets a
    /// Converter&lt;Page&gt;.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert.GetGenericArguments()))!;

    private sealed class Converter<T> : JsonConverter<JsonPatchModel<T>>
        where T : class
    {
        public override JsonPatchModel<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any other first token, such as an array, a string or a number, is refused as a JSON
            // error.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("A merge patch must be a JSON object.") { Source = "cms" };
            }
            // Parsing from the reader reads the whole object and leaves the reader on its closing
            // brace, which is where a converter must stop.
            return new JsonPatchModel<T>(JsonNode.Parse(ref reader)!.AsObject());
        }

        public override void Write(Utf8JsonWriter writer, JsonPatchModel<T> value, JsonSerializerOptions options)
            => throw new NotSupportedException("A merge patch can only be read.");
    }
}
