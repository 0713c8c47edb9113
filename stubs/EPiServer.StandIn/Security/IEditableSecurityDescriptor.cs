/*
 * Stand-in for the CMS framework: a security descriptor whose entries and inheritance flag can be
 * changed.
 */
namespace EPiServer.Security;

public interface IEditableSecurityDescriptor
{
    bool IsInherited { get; set; }

    IEnumerable<AccessControlEntry> Entries { get; }

    void Clear();

    void AddEntry(AccessControlEntry entry);
}
