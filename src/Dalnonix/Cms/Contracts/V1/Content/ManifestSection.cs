/*
 * The name of a manifest section ("locales", "propertyGroups", "contentTypes",
 * "displayTemplates"). Any text converts to a section, so unknown names reach IsDefined instead of
 * failing binding. Names compare without regard to case.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

/// <summary>
/// Any string converts to a section without being checked, including null and names that are not
/// defined. Callers test IsDefined to reject names such as "pages".
/// </summary>
[JsonConverter(typeof(StringValueJsonConverter<ManifestSection>))]
[TypeConverter(typeof(StringValueTypeConverter<ManifestSection>))]
public readonly struct ManifestSection : IEquatable<ManifestSection>, IStringValue<ManifestSection>
{
    /// <summary>
    /// These names are camel case, but IsDefined ignores case, so "ContentTypes" or "LOCALES" also
    /// counts as defined.
    /// </summary>
    private static readonly string[] Defined = ["locales", "propertyGroups", "contentTypes", "displayTemplates"];

    /// <summary>
    /// This is null in default(ManifestSection). ToString turns that into the empty string, so the
    /// default value equals new("") and is not defined.
    /// </summary>
    private readonly string? _value;

    public ManifestSection(string value) => _value = value;

    public static bool IsDefined(ManifestSection section)
        => Defined.Contains(section.ToString(), StringComparer.OrdinalIgnoreCase);

    public static implicit operator ManifestSection(string value) => new(value);

    static ManifestSection IStringValue<ManifestSection>.FromString(string value) => new(value);

    public override string ToString() => _value ?? string.Empty;

    /// <summary>
    /// Equality and the hash code both use ordinal comparison that ignores case, so "Locales" and
    /// "locales" are equal and hash alike. That keeps dictionary and set lookups consistent with
    /// ==.
    /// </summary>
    public bool Equals(ManifestSection other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is ManifestSection other && Equals(other);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public static bool operator ==(ManifestSection left, ManifestSection right) => left.Equals(right);

    public static bool operator !=(ManifestSection left, ManifestSection right) => !left.Equals(right);
}
