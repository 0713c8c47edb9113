/*
 * One page of a list result: the items of the page plus its page index, page size and the total
 * number of items in the whole list. It documents the body every list action returns.
 */
namespace Dalnonix.Cms.Contracts.V1;

public class Page<T>
{
    public IEnumerable<T> Items { get; set; } = [];

    public int PageIndex { get; set; }

    public int PageSize { get; set; }

    public int TotalCount { get; set; }
}
