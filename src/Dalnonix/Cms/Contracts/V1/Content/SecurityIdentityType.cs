/*
 * The kind of a security identity, carried as its lowercase name ("user", "role", "application").
 * The default value has the empty name and stands for an identity type with no public equivalent.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(StringValueJsonConverter<SecurityIdentityType>))]
public readonly struct SecurityIdentityType : IEquatable<SecurityIdentityType>, IStringValue<SecurityIdentityType>
{
    private readonly string? _value;

    public SecurityIdentityType(string value) => _value = value;

    public static SecurityIdentityType User { get; } = new("user");
    public static SecurityIdentityType Role { get; } = new("role");
    public static SecurityIdentityType Application { get; } = new("application");

    static SecurityIdentityType IStringValue<SecurityIdentityType>.FromString(string value) => new(value);

    public override string ToString() => _value ?? string.Empty;

    public bool Equals(SecurityIdentityType other) => string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is SecurityIdentityType other && Equals(other);

    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ToString());

    public static bool operator ==(SecurityIdentityType left, SecurityIdentityType right) => left.Equals(right);

    public static bool operator !=(SecurityIdentityType left, SecurityIdentityType right) => !left.Equals(right);
}
