/*
 * Stand-in for the CMS framework: stores the access control list of each content item.
 */
using EPiServer.Core;

namespace EPiServer.Security;

public interface IContentSecurityRepository
{
    /// <summary>
    /// The list that applies to the item: its own, or its nearest ancestor's marked inherited;
    /// null when the item does not exist.
    /// </summary>
    IContentSecurityDescriptor? Get(ContentReference contentLink);

    void Save(ContentReference contentLink, IContentSecurityDescriptor descriptor, SecuritySaveType saveType);
}
