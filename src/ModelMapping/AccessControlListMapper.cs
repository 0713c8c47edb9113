/*
 * Translates access control lists in both directions between the public contract and the CMS's
 * editable security descriptors. Inbound, a mapping context supplies the public list and a
 * descriptor that must already be set. The descriptor is made non-inherited, emptied and refilled,
 * and unsupported access levels or identity types become model errors on the context, at paths
 * indexed by entry. Outbound, entries with no public entity type, such as visitor groups, are
 * skipped with a debug log, and access flags are split into ordered lists. A static helper builds
 * the public access-denied message.
 */
using EPiServer.Core;
using EPiServer.Security;

using Microsoft.Extensions.Logging;

using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;

using AccessControlEntry = Dalnonix.Cms.Contracts.V1.Content.AccessControlEntry;
using AccessLevel = EPiServer.Security.AccessLevel;
using PublicAccessLevel = Dalnonix.Cms.Contracts.V1.Content.AccessLevel;
using SecurityEntityType = EPiServer.Security.SecurityEntityType;
using SecurityIdentityType = Dalnonix.Cms.Contracts.V1.Content.SecurityIdentityType;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class SecurityIdentityListMappingContext : MappingContext<List<SecurityIdentity>, IEditableSecurityDescriptor>
{
    public SecurityIdentityListMappingContext(OperationContext outerContext, string member = "")
        : base(outerContext, member)
    {
    }

    /// <summary>
    /// This access level is given to every identity in the list, because the public identity model
    /// carries no access of its own.
    /// </summary>
    public required AccessLevel DefaultAccessLevel { get; init; }
}

internal sealed class AccessControlListMappingContext : MappingContext<List<AccessControlEntry>, IEditableSecurityDescriptor>
{
    public AccessControlListMappingContext(OperationContext outerContext, string member = "")
        : base(outerContext, member)
    {
    }
}

internal sealed class AccessControlListMapper
{
    /// <summary>
    /// Marks identity types that have no mapping. The entry is still built with this value, and the
    /// failure is recorded as a model error on the context.
    /// </summary>
    private static readonly SecurityEntityType UndefinedEntityType = (SecurityEntityType)(-1);
    private readonly ILogger<AccessControlListMapper> logger;

    public AccessControlListMapper(ILogger<AccessControlListMapper> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Replaces the descriptor's entries with the public list. The descriptor is marked
    /// non-inherited and cleared first, so an empty public list yields an explicit empty ACL
    /// instead of inheritance. Entry order is kept, and entryIndex feeds the error paths: for
    /// example, a bad type in the third entry is reported at Path[2].type.
    /// </summary>
    public void MapToInternal(AccessControlListMappingContext context)
    {
        var internalACL = context.Internal
            ?? throw new InvalidOperationException("ACL must be assigned before calling AccessControlListMapper");

        int entryIndex = 0;

        internalACL.IsInherited = false;
        internalACL.Clear();
        foreach (var aclEntry in context.Public)
        {
            internalACL.AddEntry(new EPiServer.Security.AccessControlEntry(
                aclEntry.Name,
                MapAccessLevelToInternal(context, aclEntry.Access, entryIndex),
                MapSecurityIdentifierTypeToInternal(context, aclEntry.Type, entryIndex)));
            entryIndex++;
        }
    }

    /// <summary>
    /// Performs the same replacement for a list of identities, except that each entry receives the
    /// context's DefaultAccessLevel instead of a per-entry access list.
    /// </summary>
    public void MapToInternal(SecurityIdentityListMappingContext context)
    {
        var internalACL = context.Internal
            ?? throw new InvalidOperationException("ACL must be assigned before calling AccessControlListMapper");

        int entryIndex = 0;

        internalACL.IsInherited = false;
        internalACL.Clear();
        foreach (var securityIdentity in context.Public)
        {
            internalACL.AddEntry(new EPiServer.Security.AccessControlEntry(
                securityIdentity.Name,
                context.DefaultAccessLevel,
                MapSecurityIdentifierTypeToInternal(context, securityIdentity.Type, entryIndex)));
            entryIndex++;
        }
    }

    /// <summary>
    /// Builds the public error text and includes the content key only when it is non-empty. The
    /// required level is split into public levels and the last one is quoted. For example,
    /// Read|Edit gives [Read, Edit], so the message names Edit. NoAccess gives an empty list, so
    /// nothing is appended.
    /// </summary>
    public static string MapAccessDeniedToPublic(string? contentKey, AccessDeniedException accessDeniedException)
    {
        var message = string.IsNullOrEmpty(contentKey)
            ? "Access was denied to content."
            : $"Access was denied to content with key '{contentKey}'.";

        if (accessDeniedException.RequiredAccessLevel != null)
        {
            var requiredAccessLevels = MapAccessLevelToPublic(accessDeniedException.RequiredAccessLevel.Value);
            if (requiredAccessLevels != null && requiredAccessLevels.Count > 0)
            {
                message += $" Required access is '{requiredAccessLevels.Last()}'.";
            }
        }

        return message;
    }

    /// <summary>
    /// Combines the listed levels with bitwise OR, starting from NoAccess, so null or an empty list
    /// means no access and duplicates do no harm. Each level's string form must exactly equal a
    /// lowercase name. For example, [read, edit, x] gives Read|Edit, skips x and records a model
    /// error for it at Path[i].access[2].
    /// </summary>
    private static AccessLevel MapAccessLevelToInternal(AccessControlListMappingContext context, IEnumerable<PublicAccessLevel>? accessLevels, int entryIndex)
    {
        if (accessLevels is null)
        {
            return AccessLevel.NoAccess;
        }

        AccessLevel result = AccessLevel.NoAccess;
        int accessIndex = 0;
        foreach (var accessLevel in accessLevels)
        {
            var internalAccessLevel = accessLevel.ToString() switch
            {
                "read" => AccessLevel.Read,
                "create" => AccessLevel.Create,
                "edit" => AccessLevel.Edit,
                "publish" => AccessLevel.Publish,
                "delete" => AccessLevel.Delete,
                "admin" => AccessLevel.Administer,
                _ => AccessLevel.Undefined,
            };

            // accessIndex is advanced before continue, so later errors still point at the right
            // position.
            if (internalAccessLevel == AccessLevel.Undefined)
            {
                context.AddModelError($"Unsupported access level '{accessLevel}'.", $"{context.Path}[{entryIndex}].access[{accessIndex}]");
                accessIndex++;
                continue;
            }

            result |= internalAccessLevel;
            accessIndex++;
        }

        return result;
    }

    private static SecurityEntityType MapSecurityIdentifierTypeToInternal(MappingContext context, SecurityIdentityType publicType, int entryIndex)
    {
        // An identity type whose string form is empty is treated as Role.
        var result = publicType.ToString() switch
        {
            "user" => SecurityEntityType.User,
            "role" => SecurityEntityType.Role,
            "application" => SecurityEntityType.Application,
            "" => SecurityEntityType.Role,
            _ => UndefinedEntityType,
        };

        if (result == UndefinedEntityType)
        {
            context.AddModelError($"Unsupported security identifier type '{publicType}'.", $"{context.Path}[{entryIndex}].type");
        }

        return result;
    }

    /// <summary>
    /// Returns every supported entry whether or not the descriptor is inherited, and expands each
    /// entry's access flags into a list.
    /// </summary>
    public List<AccessControlEntry> MapToPublic(IEditableSecurityDescriptor securityDescriptor)
    {
        var publicEntries = new List<AccessControlEntry>();
        foreach (var entry in securityDescriptor.Entries)
        {
            var entityType = MapSecurityEntityTypeToPublic(entry.EntityType);
            // default marks types with no public equivalent, so visitor-group and unknown entries
            // are dropped rather than exposed.
            if (entityType == default)
            {
                logger.SkippingUnsupportedAclEntry(entry.EntityType);
                continue;
            }

            var aclEntry = new AccessControlEntry
            {
                Name = entry.Name!,
                Type = entityType,
                Access = MapAccessLevelToPublic(entry.Access),
            };

            publicEntries.Add(aclEntry);
        }
        return publicEntries;
    }

    /// <summary>
    /// Null signals an inherited descriptor. An empty list means the descriptor is explicit but
    /// holds no supported identities. Access levels are not returned here.
    /// </summary>
    public List<SecurityIdentity>? MapToPublicAccessList(IEditableSecurityDescriptor securityDescriptor)
    {
        if (securityDescriptor.IsInherited)
        {
            return null;
        }

        var publicEntries = new List<SecurityIdentity>();
        foreach (var entry in securityDescriptor.Entries)
        {
            var entityType = MapSecurityEntityTypeToPublic(entry.EntityType);
            if (entityType == default)
            {
                logger.SkippingUnsupportedAclEntry(entry.EntityType);
                continue;
            }

            var aclEntry = new SecurityIdentity
            {
                Name = entry.Name!,
                Type = entityType,
            };

            publicEntries.Add(aclEntry);
        }
        return publicEntries;
    }

    private static SecurityIdentityType MapSecurityEntityTypeToPublic(SecurityEntityType entityType)
    {
        return entityType switch
        {
            SecurityEntityType.User => SecurityIdentityType.User,
            SecurityEntityType.Role => SecurityIdentityType.Role,
            SecurityEntityType.VisitorGroup => default,
            SecurityEntityType.Application => SecurityIdentityType.Application,
            _ => default,
        };
    }

    /// <summary>
    /// Expands a flag set into public levels in a fixed order from Read to Admin. NoAccess gives an
    /// empty list, and exactly FullAccess returns every public value.
    /// </summary>
    private static IList<PublicAccessLevel>? MapAccessLevelToPublic(AccessLevel internalLevel)
    {
        if (internalLevel == AccessLevel.NoAccess)
        {
            return [];
        }

        if (internalLevel == AccessLevel.FullAccess)
        {
            return PublicAccessLevel.GetValues();
        }

        var accessLevels = new List<PublicAccessLevel>();

        if (internalLevel.HasFlag(AccessLevel.Read))
        {
            accessLevels.Add(PublicAccessLevel.Read);
        }

        if (internalLevel.HasFlag(AccessLevel.Create))
        {
            accessLevels.Add(PublicAccessLevel.Create);
        }

        if (internalLevel.HasFlag(AccessLevel.Edit))
        {
            accessLevels.Add(PublicAccessLevel.Edit);
        }

        if (internalLevel.HasFlag(AccessLevel.Publish))
        {
            accessLevels.Add(PublicAccessLevel.Publish);
        }

        if (internalLevel.HasFlag(AccessLevel.Delete))
        {
            accessLevels.Add(PublicAccessLevel.Delete);
        }

        if (internalLevel.HasFlag(AccessLevel.Administer))
        {
            accessLevels.Add(PublicAccessLevel.Admin);
        }

        return accessLevels;
    }
}

internal static partial class AccessControlListMapperLoggerExtensions
{
    /// <summary>
    /// A source-generated debug log that is written when an outbound entry is skipped.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Skipping unsupported ACL entry with EntityType {EntityType}")]
    public static partial void SkippingUnsupportedAclEntry(
        this ILogger logger,
        SecurityEntityType entityType);
}
