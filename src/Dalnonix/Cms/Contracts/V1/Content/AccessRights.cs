/*
 * The access control list of a resource: its entries and whether they are inherited from an
 * ancestor. Request body and merge-patch target.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class AccessRights
{
    public string Key { get; set; }

    public ResourceType ResourceType { get; set; }

    public List<AccessControlEntry> Entries { get; set; } = [];

    public bool IsInherited { get; set; }
}
