/*
 * Adds a sequence of items to any collection, such as a HashSet.
 */
namespace Dalnonix.Cms.Extensions;

public static class CollectionAddRangeExtensions
{
    public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            target.Add(item);
        }
    }
}
