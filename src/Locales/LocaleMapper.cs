/*
 * Fields map one to one except access rights. A missing ACL, or one equal to the default of Edit
 * for the Everyone role, is exposed as null. When mapping back, a null public list clears the
 * branch ACL. Errors from converting access rights are recorded on the caller's operation context
 * under 'accessRights'.
 */
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using AccessControlEntry = EPiServer.Security.AccessControlEntry;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content.Locales;

/// <summary>
/// Bidirectional mapper between language branches and public Locale contracts.
/// </summary>
internal class LocaleMapper
{
    private readonly AccessControlListMapper _accessControlListMapper;

    public LocaleMapper(AccessControlListMapper accessControlListMapper)
    {
        _accessControlListMapper = accessControlListMapper;
    }

    /// <summary>
    /// Built fresh on every read so no caller can alter a shared default; it serves only as the
    /// comparison value in MapAclToPublic.
    /// </summary>
    private static AccessControlList DefaultAcl
    {
        get
        {
            var acl = new AccessControlList();
            acl.Add(new AccessControlEntry("Everyone", AccessLevel.Edit, SecurityEntityType.Role));
            return acl;
        }
    }

    private static AccessLevel DefaultAccessLevel => AccessLevel.Edit;

    /// <summary>
    /// CreatedBy and LastModifiedBy fall back to empty strings when the branch has no user
    /// recorded.
    /// </summary>
    public Locale MapToPublic(LanguageBranch languageBranch)
    {
        return new Locale
        {
            Key = languageBranch.LanguageID,
            DisplayName = languageBranch.Name,
            IsEnabled = languageBranch.Enabled,
            SortOrder = languageBranch.SortIndex,
            RouteSegment = languageBranch.URLSegment,
            AccessRights = MapAclToPublic(languageBranch.ACL),
            Created = languageBranch.Created.ToTimeStamp(),
            CreatedBy = languageBranch.CreatedBy ?? "",
            LastModified = languageBranch.Saved.ToTimeStamp(),
            LastModifiedBy = languageBranch.SavedBy ?? "",
        };
    }

    private List<SecurityIdentity>? MapAclToPublic(AccessControlList? internalAcl)
    {
        if (internalAcl is null || internalAcl.Equals(DefaultAcl))
        {
            return null;
        }

        return _accessControlListMapper.MapToPublicAccessList(internalAcl);
    }

    /// <summary>
    /// Name, enabled flag, sort order and route segment are overwritten unconditionally, so null or
    /// default values in the Locale replace what the branch held; the route segment is checked
    /// later by the caller's save.
    /// </summary>
    public void MapToInternal(
        OperationContext context,
        Locale locale,
        LanguageBranch languageBranch)
    {
        languageBranch.Name = locale.DisplayName;
        languageBranch.Enabled = locale.IsEnabled;
        languageBranch.SortIndex = locale.SortOrder;
        languageBranch.URLSegment = locale.RouteSegment;

        if (locale.AccessRights is null)
        {
            languageBranch.ACL = null;
        }
        else
        {
            // The new list is assigned to the branch first and passed as Internal, so the access
            // list mapper fills the branch's own ACL.
            languageBranch.ACL = new AccessControlList();
            var mappingContext = new SecurityIdentityListMappingContext(context, "accessRights") 
            { 
                Public = locale.AccessRights.ToList(),
                Internal = languageBranch.ACL,
                DefaultAccessLevel = DefaultAccessLevel
            };
            _accessControlListMapper.MapToInternal(mappingContext);
        }
    }
}
