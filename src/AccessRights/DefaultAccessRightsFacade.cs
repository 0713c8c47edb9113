/*
 * Serves explicit access-control lists on content items through the public access-rights model,
 * and supports only the Content resource type. Every operation turns the public key into a content
 * reference with ContentReferenceMapper and loads the security descriptor from
 * IContentSecurityRepository. An inherited descriptor counts as having no explicit list of its
 * own. Create and patch validate the context, map entries through the nested AccessRightsMapper
 * and save with Replace. Delete saves an empty inherited list instead. Outcomes are reported
 * through context calls such as NotFound and ConflictingResource, or through context.Result.
 */
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccessControlEntry = Dalnonix.Cms.Contracts.V1.Content.AccessControlEntry;

namespace Dalnonix.Cms.Service.V1.Content.AccessRights;

internal class DefaultAccessRightsFacade : IAccessRightsFacade
{
    private readonly IContentSecurityRepository _contentSecurityRepository;
    private readonly ContentReferenceMapper _contentReferenceMapper;
    private readonly AccessRightsMapper _mapper;

    public DefaultAccessRightsFacade(
        IContentSecurityRepository contentSecurityRepository,
        AccessControlListMapper aclMapper,
        ContentReferenceMapper contentReferenceMapper)
    {
        _contentSecurityRepository = contentSecurityRepository;
        _contentReferenceMapper = contentReferenceMapper;
        // The entry mapper is built here around the injected AccessControlListMapper, so the
        // facade and its mapper share that one instance.
        _mapper = new AccessRightsMapper(aclMapper);
    }

    /// <summary>
    /// Returns null for a non-content type, an unresolvable key or a missing descriptor. It also
    /// returns null for an inherited descriptor unless acceptResource includes Inherited. With that
    /// flag, the result is keyed by the item the rights come from: for a child inheriting from item
    /// P, Key is P's public key and IsInherited is true.
    /// </summary>
    public async Task<Dalnonix.Cms.Contracts.V1.Content.AccessRights?> GetAsync(ResourceType resourceType, string key, AcceptResource acceptResource = AcceptResource.None, CancellationToken cancellationToken = default)
    {
        if (resourceType != ResourceType.Content)
            return null;

        var contentRef = _contentReferenceMapper.MapToInternal(key);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentRef))
            return null;

        var securityDescriptor = _contentSecurityRepository.Get(contentRef);
        if (securityDescriptor is null)
            return null;

        if (securityDescriptor.IsInherited)
        {
            // An inherited descriptor that names no source also yields null, because there is no
            // key to report.
            if (acceptResource.HasFlag(AcceptResource.Inherited) is false || EPiServer.Core.ContentReference.IsNullOrEmpty(securityDescriptor.InheritedFrom))
                return null;

            return _mapper.MapToPublic(_contentReferenceMapper.MapToPublic(securityDescriptor.InheritedFrom).Key, securityDescriptor);
        }

        return _mapper.MapToPublic(key, securityDescriptor);
    }

    /// <summary>
    /// Creation is allowed only when the item has no explicit list, meaning no descriptor or an
    /// inherited one. A non-inherited descriptor is a conflict. The checks run in this order:
    /// resource type, key, conflict, model validation, entry mapping. Each failure returns early,
    /// so nothing is saved.
    /// </summary>
    public async Task CreateAsync(AccessRightsCreateCommandContext context, CancellationToken cancellationToken = default)
    {
        if (context.ResourceType != ResourceType.Content)
        {
            context.NotFound();
            return;
        }

        var contentRef = _contentReferenceMapper.MapToInternal(context.Key);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentRef))
        {
            context.NotFound();
            return;
        }

        var existingSecurityDescriptor = _contentSecurityRepository.Get(contentRef);
        if (existingSecurityDescriptor is not null && existingSecurityDescriptor.IsInherited is false)
        {
            context.ConflictingResource($"There is already access rights assigned to resource of type '{context.ResourceType}' and key '{context.Key}'.");
            return;
        }

        // Validation runs only after the existence and conflict checks pass, so a missing or
        // conflicting resource is reported ahead of any model errors.
        if (context.ValidateModel() is false)
            return;

        // This is a new list for the reference, so only the submitted entries end up stored;
        // unlike DeleteAsync, IsInherited is not set here.
        var newStoredSecurityDescriptor = new ContentAccessControlList(contentRef);
        var mappingSucceeded = _mapper.MapToInternal(context, context.Input, newStoredSecurityDescriptor);
        // The ACL mapper records mapping problems on the context; returning here skips the save.
        if (mappingSucceeded is false)
            return;

        // Replace overwrites whatever was stored for the item, including an inherited descriptor.
        _contentSecurityRepository.Save(contentRef, newStoredSecurityDescriptor, SecuritySaveType.Replace);

        if (context.ReturnRepresentation is true)
        {
            // The descriptor is read again after saving, so the response shows what the repository
            // holds rather than the in-memory list.
            var securityDescriptor = _contentSecurityRepository.Get(contentRef);
            context.Result = _mapper.MapToPublic(context.Key, securityDescriptor);
        }
    }

    /// <summary>
    /// Only explicit lists can be patched; a missing or inherited descriptor is reported as not
    /// found. The current list is mapped to the public model and set as context.Existing before
    /// ApplyPatch, because the patch is applied to that public form. The resulting context.Patched
    /// is then validated and mapped onto a writable clone that replaces the stored list.
    /// </summary>
    public async Task PatchAsync(AccessRightsPatchCommandContext context, CancellationToken cancellationToken = default)
    {
        if (context.ResourceType != ResourceType.Content)
        {
            context.NotFound();
            return;
        }

        var contentRef = _contentReferenceMapper.MapToInternal(context.Key);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentRef))
        {
            context.NotFound();
            return;
        }

        var existing = _contentSecurityRepository.Get(contentRef);
        if (existing is null || existing.IsInherited is true)
        {
            context.NotFound();
            return;
        }

        context.Existing = _mapper.MapToPublic(context.Key, existing);
        context.ApplyPatch();

        if (context.ValidateModel() is false)
            return;

        // The clone starts from the existing descriptor, so anything the mapper does not set
        // carries over.
        var withModificationApplied = (IContentSecurityDescriptor)existing.CreateWritableClone();
        var mappingSucceeded = _mapper.MapToInternal(context, context.Patched, withModificationApplied);
        if (mappingSucceeded is false)
            return;

        _contentSecurityRepository.Save(contentRef, withModificationApplied, SecuritySaveType.Replace);

        if (context.ReturnRepresentation is true)
        {
            var securityDescriptor = _contentSecurityRepository.Get(contentRef);
            context.Result = _mapper.MapToPublic(context.Key, securityDescriptor);
        }
    }

    /// <summary>
    /// Deleting reverts the item to inheritance: an empty list with IsInherited true replaces the
    /// explicit one. Only explicit lists can be deleted; a missing or inherited descriptor is not
    /// found.
    /// </summary>
    public async Task DeleteAsync(AccessRightsDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        if (context.ResourceType != ResourceType.Content)
        {
            context.NotFound();
            return;
        }

        var contentRef = _contentReferenceMapper.MapToInternal(context.Key);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentRef))
        {
            context.NotFound();
            return;
        }

        var existing = _contentSecurityRepository.Get(contentRef);
        if (existing is null || existing.IsInherited is true)
        {
            context.NotFound();
            return;
        }

        var withoutSpecificAcl = new ContentAccessControlList(contentRef)
        {
            IsInherited = true
        };

        _contentSecurityRepository.Save(contentRef, withoutSpecificAcl, SecuritySaveType.Replace);

        if (context.ReturnRepresentation is true)
        {
            // existing was read before the save, so the response shows the entries that were
            // removed.
            context.Result = _mapper.MapToPublic(context.Key, existing);
        }
    }

    /// <summary>
    /// Wraps AccessControlListMapper, which converts only the entries, and adds the key, resource
    /// type and inheritance flag.
    /// </summary>
    private sealed class AccessRightsMapper
    {
        private readonly AccessControlListMapper _aclMapper;

        public AccessRightsMapper(AccessControlListMapper aclMapper)
        {
            _aclMapper = aclMapper;
        }

        /// <summary>
        /// A null entry list from the ACL mapper becomes an empty list. ResourceType is always
        /// Content, matching the only type the facade accepts.
        /// </summary>
        public Dalnonix.Cms.Contracts.V1.Content.AccessRights MapToPublic(string key, IContentSecurityDescriptor internalAcl)
        {
            return new Dalnonix.Cms.Contracts.V1.Content.AccessRights()
            {
                Key = key,
                ResourceType = ResourceType.Content,
                Entries = _aclMapper.MapToPublic(internalAcl) ?? new List<AccessControlEntry>(),
                IsInherited = internalAcl.IsInherited
            };
        }

        /// <summary>
        /// The entries are copied into a list and the target descriptor is filled in place. Success
        /// is read back from CausedProblems once mapping ends.
        /// </summary>
        public bool MapToInternal(OperationContext context, Dalnonix.Cms.Contracts.V1.Content.AccessRights accessRights, IContentSecurityDescriptor internalAcl)
        {
            var aclMappingContext = new AccessControlListMappingContext(context, "entries")
            {
                Public = accessRights.Entries.ToList(),
                Internal = internalAcl
            };

            _aclMapper.MapToInternal(aclMappingContext);
            return aclMappingContext.CausedProblems is false;
        }
    }
}
