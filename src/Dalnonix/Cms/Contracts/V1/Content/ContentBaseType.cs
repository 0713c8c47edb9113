/*
 * The public base type of a content type: "_" plus the lowercased base name, for example "_page"
 * or "_component". Undefined is the empty string. Values compare without regard to case.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(StringValueJsonConverter<ContentBaseType>))]
public readonly struct ContentBaseType : IEquatable<ContentBaseType>, IStringValue<ContentBaseType>
{
    private readonly string? _value;

    public ContentBaseType(string value) => _value = value;

    public static ContentBaseType Undefined { get; } = new(string.Empty);
    public static ContentBaseType Component { get; } = new("_component");
    public static ContentBaseType Section { get; } = new("_section");
    public static ContentBaseType Experience { get; } = new("_experience");

    /// <summary>
    /// The public values of the known base types.
    /// </summary>
    private static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase)
    {
        "_page", "_component", "_media", "_image", "_video", "_folder", "_experience", "_section",
    };

    public static bool IsDefined(string value) => value is not null && Known.Contains(value);

    public int Length => ToString().Length;

    public static implicit operator ContentBaseType(string value) => new(value);

    static ContentBaseType IStringValue<ContentBaseType>.FromString(string value) => new(value);

    public override string ToString() => _value ?? string.Empty;

    public bool Equals(ContentBaseType other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is ContentBaseType other && Equals(other);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public static bool operator ==(ContentBaseType left, ContentBaseType right) => left.Equals(right);

    public static bool operator !=(ContentBaseType left, ContentBaseType right) => !left.Equals(right);
}
