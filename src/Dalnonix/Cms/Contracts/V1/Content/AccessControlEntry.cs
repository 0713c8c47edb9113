/*
 * One entry of an access control list: a security identity and the access levels it is granted.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class AccessControlEntry
{
    public string Name { get; set; }

    public SecurityIdentityType Type { get; set; }

    public IList<AccessLevel>? Access { get; set; }
}
