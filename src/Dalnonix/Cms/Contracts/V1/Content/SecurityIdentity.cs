/*
 * A user, role or application named in an access list.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class SecurityIdentity
{
    public string Name { get; set; }

    public SecurityIdentityType Type { get; set; }
}
