/*
 * A bound of a property's value range: an integer, a floating-point number or a point in time,
 * depending on the property type. In JSON, numbers stay numbers and points in time are strings.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(PropertyMatchedValueJsonConverter))]
public readonly struct PropertyMatchedValue
{
    /// <summary>
    /// This holds a boxed int, double or DateTimeOffset. In default(PropertyMatchedValue) it is
    /// null: every cast rejects it, and Write emits JSON null.
    /// </summary>
    private readonly object _value;

    private PropertyMatchedValue(object value) => _value = value;

    public static implicit operator PropertyMatchedValue(int value) => new(value);

    public static implicit operator PropertyMatchedValue(double value) => new(value);

    public static implicit operator PropertyMatchedValue(DateTimeOffset value) => new(value);

    /// <summary>
    /// Either stored number converts. Convert.ToInt32 rounds a double to the nearest integer, with
    /// ties going to the even one (2.5 gives 2, 3.7 gives 4). A value outside the int range throws
    /// OverflowException.
    /// </summary>
    public static explicit operator int(PropertyMatchedValue value) => Convert.ToInt32(value.Number(), CultureInfo.InvariantCulture);

    public static explicit operator double(PropertyMatchedValue value) => Convert.ToDouble(value.Number(), CultureInfo.InvariantCulture);

    public static explicit operator DateTimeOffset(PropertyMatchedValue value) => value._value switch
    {
        DateTimeOffset timestamp => timestamp,
        _ => throw new InvalidCastException("The value is not a point in time."),
    };

    /// <summary>
    /// Number rejects a point in time or the null of the default value with InvalidCastException.
    /// Both numeric casts go through it.
    /// </summary>
    private object Number() => _value is DateTimeOffset or null
        ? throw new InvalidCastException("The value is not a number.")
        : _value;

    private sealed class PropertyMatchedValueJsonConverter : JsonConverter<PropertyMatchedValue>
    {
        public override PropertyMatchedValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Number:
                    // TryGetInt32 fails for a fraction, an exponent or a value outside the int
                    // range. So 10 is read as an int, while 10.5 and 3000000000 are read as
                    // doubles.
                    return reader.TryGetInt32(out var integer) ? integer : reader.GetDouble();
                // A string that does not parse as a date falls to the default branch. JSON null,
                // booleans, arrays and objects throw there as well.
                case JsonTokenType.String when reader.TryGetDateTimeOffset(out var timestamp):
                    return timestamp;
                default:
                    throw new JsonException("Expected a number or a date and time.");
            }
        }

        public override void Write(Utf8JsonWriter writer, PropertyMatchedValue value, JsonSerializerOptions options)
        {
            switch (value._value)
            {
                case int integer:
                    writer.WriteNumberValue(integer);
                    break;
                case double number:
                    writer.WriteNumberValue(number);
                    break;
                case DateTimeOffset timestamp:
                    // This writes the ISO 8601 round-trip form, which Read parses back through
                    // TryGetDateTimeOffset.
                    writer.WriteStringValue(timestamp);
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }
    }
}
