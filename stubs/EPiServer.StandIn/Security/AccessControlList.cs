/*
 * Stand-in for the CMS framework: an ordered list of access control entries with an inheritance
 * flag. An entry for a name and identity kind already in the list replaces it. The access a
 * principal has is the union of the entries that match it, or full access for the administrators
 * role. Two lists are equal when their inheritance flag and their set of entries are equal.
 */
using System.Collections;
using System.Security.Principal;

namespace EPiServer.Security;

public class AccessControlList : IEditableSecurityDescriptor, IEnumerable<AccessControlEntry>
{
    private readonly List<AccessControlEntry> _entries = [];

    public AccessControlList()
    {
    }

    protected AccessControlList(AccessControlList source)
    {
        IsInherited = source.IsInherited;
        _entries.AddRange(source._entries);
    }

    public bool IsInherited { get; set; }

    public IEnumerable<AccessControlEntry> Entries => _entries.ToList();

    public void Add(AccessControlEntry entry) => AddEntry(entry);

    public void AddEntry(AccessControlEntry entry)
    {
        var index = _entries.FindIndex(e => e.EntityType == entry.EntityType
            && string.Equals(e.Name, entry.Name, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
            _entries[index] = entry;
        else
            _entries.Add(entry);
    }

    public void Clear() => _entries.Clear();

    /// <summary>
    /// The rights of every entry that matches the principal, combined; the administrators role
    /// has full access whatever the entries say.
    /// </summary>
    internal AccessLevel GetAccessLevel(IPrincipal? principal) =>
        principal?.IsInRole(ContentSecurityRepository.AdministratorsRole) == true
            ? AccessLevel.FullAccess
            : _entries.Where(e => e.Matches(principal)).Aggregate(AccessLevel.NoAccess, (level, e) => level | e.Access);

    /// <summary>
    /// True when the entries give the principal every right in <paramref name="access"/>;
    /// NoAccess is always granted.
    /// </summary>
    public bool QueryDistinctAccess(IPrincipal? principal, AccessLevel access) =>
        (GetAccessLevel(principal) & access) == access;

    public virtual object CreateWritableClone() => new AccessControlList(this);

    public IEnumerator<AccessControlEntry> GetEnumerator() => _entries.ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Equals(object? obj) => obj is AccessControlList other
        && IsInherited == other.IsInherited
        && _entries.Count == other._entries.Count
        && _entries.All(other._entries.Contains);

    public override int GetHashCode() => _entries.Aggregate(IsInherited.GetHashCode(), (hash, e) => hash ^ e.GetHashCode());
}
