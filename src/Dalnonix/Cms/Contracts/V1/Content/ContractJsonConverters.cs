/*
 * Converters that give the contract models their own wire shape: string-valued structs read and
 * write as JSON strings (and one bound from the query converts from strings for model binding),
 * and enums read and write as camelCase strings. The types name these converters in attributes,
 * so any serializer options treat them the same way.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

/// <summary>
/// A struct that wraps a string and can be created from one.
/// </summary>
internal interface IStringValue<TSelf> where TSelf : struct, IStringValue<TSelf>
{
    static abstract TSelf FromString(string value);
}

internal sealed class StringValueJsonConverter<T> : JsonConverter<T> where T : struct, IStringValue<T>
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return default;
        }

        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException($"Expected a string value for '{typeof(T).Name}'.");
        }

        return T.FromString(reader.GetString()!);
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString());
}

internal sealed class StringValueTypeConverter<T> : TypeConverter where T : struct, IStringValue<T>
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        => value is string text ? T.FromString(text) : base.ConvertFrom(context, culture, value);
}

/// <summary>
/// Reads and writes enum values as camelCase names; reading ignores case.
/// </summary>
internal sealed class CamelCaseEnumConverter<T>() : JsonStringEnumConverter<T>(JsonNamingPolicy.CamelCase) where T : struct, Enum;
