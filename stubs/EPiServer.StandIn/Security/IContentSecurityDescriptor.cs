/*
 * Stand-in for the CMS framework: the access control list that applies to one content item, with
 * the item it is inherited from when it is not the item's own.
 */
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

public interface IContentSecurityDescriptor : IEditableSecurityDescriptor
{
    ContentReference? InheritedFrom { get; }

    /// <summary>
    /// True when the principal holds every right in <paramref name="access"/>.
    /// </summary>
    bool HasAccess(IPrincipal? principal, AccessLevel access);

    object CreateWritableClone();
}
