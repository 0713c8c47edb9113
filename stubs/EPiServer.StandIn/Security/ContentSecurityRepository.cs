/*
 * Stand-in for the CMS framework: keeps the explicit access control list of each content item in
 * memory, keyed by content ID. An item without a list of its own inherits the list of its nearest
 * ancestor that has one. The top of the tree starts out with the default list: Everyone may read
 * and the administrators role has full access.
 */
using System.Collections.Concurrent;
using EPiServer.Core;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Security;

public sealed class ContentSecurityRepository : IContentSecurityRepository
{
    /// <summary>
    /// The role with full access to all content, named in the default list.
    /// </summary>
    public const string AdministratorsRole = "Administrators";

    private static readonly AccessControlEntry[] DefaultEntries =
    [
        new(EveryoneRole.RoleName, AccessLevel.Read, SecurityEntityType.Role),
        new(AdministratorsRole, AccessLevel.FullAccess, SecurityEntityType.Role),
    ];

    private readonly ConcurrentDictionary<int, AccessControlEntry[]> _lists = new();
    private readonly IServiceProvider _services;

    /// <summary>
    /// The content repository is resolved on use, since content stores may depend on this one.
    /// </summary>
    public ContentSecurityRepository(IServiceProvider services)
    {
        _services = services;
    }

    public IContentSecurityDescriptor? Get(ContentReference contentLink)
    {
        if (ContentReference.IsNullOrEmpty(contentLink))
            return null;

        var lineage = ContentLineage.ItemAndAncestors(_services.GetRequiredService<IContentRepository>(), contentLink);
        if (lineage.Count == 0)
            return null;

        var ownerIndex = lineage.FindIndex(link => _lists.ContainsKey(link.ID));
        var entries = ownerIndex >= 0 ? _lists[lineage[ownerIndex].ID] : DefaultEntries;
        if (ownerIndex < 0)
            ownerIndex = lineage.Count - 1;

        var descriptor = new ContentAccessControlList(lineage[0])
        {
            IsInherited = ownerIndex > 0,
            InheritedFrom = ownerIndex > 0 ? lineage[ownerIndex] : null,
        };
        foreach (var entry in entries)
            descriptor.AddEntry(entry);

        return descriptor;
    }

    /// <summary>
    /// An inherited descriptor removes the item's own list, so it inherits again; any other
    /// replaces the item's list with the descriptor's entries.
    /// </summary>
    public void Save(ContentReference contentLink, IContentSecurityDescriptor descriptor, SecuritySaveType saveType)
    {
        if (descriptor.IsInherited)
            _lists.TryRemove(contentLink.ID, out _);
        else
            _lists[contentLink.ID] = descriptor.Entries.ToArray();
    }
}
