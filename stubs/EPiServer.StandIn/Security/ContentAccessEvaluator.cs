/*
 * Stand-in for the CMS framework: checks a principal's rights on a content item against the access
 * control list the security repository gives for it. An item not saved yet is checked against its
 * parent; an item without a list is unrestricted.
 */
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

public sealed class ContentAccessEvaluator : IContentAccessEvaluator
{
    private readonly IContentSecurityRepository _securityRepository;
    private readonly IPrincipalAccessor _principalAccessor;

    public ContentAccessEvaluator(IContentSecurityRepository securityRepository, IPrincipalAccessor principalAccessor)
    {
        _securityRepository = securityRepository;
        _principalAccessor = principalAccessor;
    }

    public bool HasAccess(IContent content, IPrincipal? principal, AccessLevel access)
    {
        if (access == AccessLevel.NoAccess)
            return true;

        var link = ContentReference.IsNullOrEmpty(content.ContentLink) ? content.ParentLink : content.ContentLink;
        var descriptor = _securityRepository.Get(link);
        return descriptor is null || descriptor.HasAccess(principal ?? _principalAccessor.Principal, access);
    }
}
