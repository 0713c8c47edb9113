/*
 * A public access level, carried as its lowercase name ("read", "create", "edit", "publish",
 * "delete", "admin"). Any other text is kept as given so the mapper can report it.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(StringValueJsonConverter<AccessLevel>))]
public readonly struct AccessLevel : IEquatable<AccessLevel>, IStringValue<AccessLevel>
{
    private readonly string? _value;

    public AccessLevel(string value) => _value = value;

    public static AccessLevel Read { get; } = new("read");
    public static AccessLevel Create { get; } = new("create");
    public static AccessLevel Edit { get; } = new("edit");
    public static AccessLevel Publish { get; } = new("publish");
    public static AccessLevel Delete { get; } = new("delete");
    public static AccessLevel Admin { get; } = new("admin");

    /// <summary>
    /// All six levels, from Read to Admin, in a new list.
    /// </summary>
    public static IList<AccessLevel> GetValues() => [Read, Create, Edit, Publish, Delete, Admin];

    static AccessLevel IStringValue<AccessLevel>.FromString(string value) => new(value);

    public override string ToString() => _value ?? string.Empty;

    public bool Equals(AccessLevel other) => string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is AccessLevel other && Equals(other);

    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ToString());

    public static bool operator ==(AccessLevel left, AccessLevel right) => left.Equals(right);

    public static bool operator !=(AccessLevel left, AccessLevel right) => !left.Equals(right);
}
