/*
 * Paging options of a list request, bound from the query string: the zero-based page index and
 * the page size.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Models;

internal record ListOptions
{
    [Range(0, int.MaxValue)]
    public int PageIndex { get; init; }

    [Range(1, 10_000)]
    public int PageSize { get; init; } = 100;
}
