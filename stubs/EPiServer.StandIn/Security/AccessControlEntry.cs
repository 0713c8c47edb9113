/*
 * Stand-in for the CMS framework: one immutable entry of an access control list, granting a user,
 * role or other identity a set of access rights. Entries compare by value, names ignoring case.
 */
using System.Security.Principal;

namespace EPiServer.Security;

public sealed class AccessControlEntry : IEquatable<AccessControlEntry>
{
    /// <summary>
    /// Without an entity type the name is taken as a role, as for <see cref="EveryoneRole"/>.
    /// </summary>
    public AccessControlEntry(string name, AccessLevel access)
        : this(name, access, SecurityEntityType.Role)
    {
    }

    public AccessControlEntry(string name, AccessLevel access, SecurityEntityType entityType)
    {
        Name = name;
        Access = access;
        EntityType = entityType;
    }

    public string? Name { get; }

    public AccessLevel Access { get; }

    public SecurityEntityType EntityType { get; }

    /// <summary>
    /// A role entry matches the Everyone role or a role of the principal; a user entry matches the
    /// principal's name. Other identity kinds never match a principal.
    /// </summary>
    internal bool Matches(IPrincipal? principal) => EntityType switch
    {
        SecurityEntityType.Role => string.Equals(Name, EveryoneRole.RoleName, StringComparison.OrdinalIgnoreCase)
            || (Name is not null && principal?.IsInRole(Name) == true),
        SecurityEntityType.User => principal?.Identity?.IsAuthenticated == true
            && string.Equals(Name, principal.Identity.Name, StringComparison.OrdinalIgnoreCase),
        _ => false,
    };

    public bool Equals(AccessControlEntry? other) => other is not null
        && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
        && Access == other.Access
        && EntityType == other.EntityType;

    public override bool Equals(object? obj) => Equals(obj as AccessControlEntry);

    public override int GetHashCode() => HashCode.Combine(
        Name is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name), Access, EntityType);
}
