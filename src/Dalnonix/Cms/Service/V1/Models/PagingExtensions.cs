/*
 * Paging helpers: cut one page out of a sequence, and map the items of a page while keeping its
 * paging data.
 */
namespace Dalnonix.Cms.Service.V1.Models;

internal static class PagingExtensions
{
    /// <summary>
    /// The page the options ask for; the total is the count of the whole source.
    /// </summary>
    public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> source, ListOptions options)
    {
        var items = source.ToList();
        return items.SlicePage(options.PageSize, options.PageIndex, items.Count);
    }

    /// <summary>
    /// The page of the given size and index; the total is reported as given.
    /// </summary>
    public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> source, int pageSize, int pageIndex, int totalCount)
    {
        var skip = (long)pageIndex * pageSize;
        var page = skip >= int.MaxValue ? [] : source.Skip((int)skip).Take(pageSize).ToList();
        return new PagedEnumerable<T>(page, pageIndex, pageSize, totalCount);
    }

    /// <summary>
    /// Maps the items of the page; the page index, size and total stay the same.
    /// </summary>
    public static IPagedEnumerable<TResult> Select<TSource, TResult>(this IPagedEnumerable<TSource> source, Func<TSource, TResult> selector)
    {
        return new PagedEnumerable<TResult>(Enumerable.Select(source, selector).ToList(), source.PageIndex, source.PageSize, source.TotalCount);
    }
}
