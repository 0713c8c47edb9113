/*
 * Base of the list query contexts: the paging options in, one page of results out. ToActionResult
 * answers 200 with the page, or the recorded problem.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1;

internal abstract class ListQueryContext<T> : OperationContext
    where T : class
{
    public required ListOptions Options { get; init; }

    public IPagedEnumerable<T>? Result { get; set; }

    public IActionResult ToActionResult()
    {
        if (TryGetProblem(out _, out _, out _))
        {
            return CreateProblemResult();
        }
        return new OkObjectResult(Result ?? PagedEnumerable.Empty<T>());
    }
}
