/*
 * Stand-in for the CMS framework: the category IDs a category property holds, in order.
 */
using System.Collections;

namespace EPiServer.Core;

public class CategoryList : IEnumerable<int>
{
    private readonly List<int> _ids;

    public CategoryList(IEnumerable<int> ids) => _ids = [.. ids];

    public IEnumerator<int> GetEnumerator() => _ids.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
