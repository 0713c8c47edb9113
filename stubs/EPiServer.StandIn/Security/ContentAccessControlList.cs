/*
 * Stand-in for the CMS framework: the access control list of one content item. A new instance is
 * empty and not inherited; the security repository fills in InheritedFrom when the list comes from
 * an ancestor.
 */
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

public class ContentAccessControlList : AccessControlList, IContentSecurityDescriptor
{
    public ContentAccessControlList(ContentReference contentLink)
    {
        ContentLink = contentLink;
    }

    private ContentAccessControlList(ContentAccessControlList source)
        : base(source)
    {
        ContentLink = source.ContentLink;
        InheritedFrom = source.InheritedFrom;
    }

    public ContentReference? ContentLink { get; }

    public ContentReference? InheritedFrom { get; set; }

    public bool HasAccess(IPrincipal? principal, AccessLevel access) => QueryDistinctAccess(principal, access);

    public override object CreateWritableClone() => new ContentAccessControlList(this);
}
