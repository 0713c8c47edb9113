/*
 * One page of a list: enumerates the items of the page and tells the page index, the page size
 * and the number of items in the whole list. Serialised as the Page contract.
 */
namespace Dalnonix.Cms.Service.V1.Models;

internal interface IPagedEnumerable<out T> : IEnumerable<T>
{
    int PageIndex { get; }

    int PageSize { get; }

    int TotalCount { get; }
}
