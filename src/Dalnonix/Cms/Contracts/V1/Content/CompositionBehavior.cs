/*
 * A composition behavior of a content type, carried as its camelCase name such as
 * "sectionEnabled". Values compare without regard to case.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

/// <summary>
/// The converter turns a JSON null into default(CompositionBehavior), whose null _value reads back
/// as an empty string, and it writes every value, default included, as a JSON string.
/// </summary>
[JsonConverter(typeof(StringValueJsonConverter<CompositionBehavior>))]
public readonly struct CompositionBehavior : IEquatable<CompositionBehavior>, IStringValue<CompositionBehavior>
{
    private readonly string? _value;

    public CompositionBehavior(string value) => _value = value;

    public static CompositionBehavior SectionEnabled { get; } = new("sectionEnabled");

    public static implicit operator CompositionBehavior(string value) => new(value);

    static CompositionBehavior IStringValue<CompositionBehavior>.FromString(string value) => new(value);

    public override string ToString() => _value ?? string.Empty;

    /// <summary>
    /// Compares the ToString forms ignoring case, so new("SECTIONENABLED") equals SectionEnabled,
    /// and default equals new("") because both give an empty string.
    /// </summary>
    public bool Equals(CompositionBehavior other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is CompositionBehavior other && Equals(other);

    /// <summary>
    /// Uses the same case-insensitive comparer as Equals so that equal values share a hash code in
    /// sets and dictionaries.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public static bool operator ==(CompositionBehavior left, CompositionBehavior right) => left.Equals(right);

    public static bool operator !=(CompositionBehavior left, CompositionBehavior right) => !left.Equals(right);
}
