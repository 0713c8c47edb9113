/*
 * Stand-in for the CMS framework: an ordered list of links.
 */
using System.Collections;

namespace EPiServer.SpecializedProperties;

/// <summary>
/// Only adds and enumerates links, unlike the framework's collection, which also removes them.
/// </summary>
public class LinkItemCollection : IEnumerable<LinkItem>
{
    private readonly List<LinkItem> _items = [];

    public void Add(LinkItem item) => _items.Add(item);

    public IEnumerator<LinkItem> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal LinkItemCollection Copy()
    {
        var copy = new LinkItemCollection();
        foreach (var item in _items)
        {
            copy.Add(item.Copy());
        }
        return copy;
    }
}
