/*
 * Context for deleting a resource. The facade puts the current resource in Result, which becomes
 * the 200 body, then checks that it is not read-only and that the precondition matches.
 */
using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Service.V1;

internal class DeleteCommandContext<T> : CommandContext<T>
    where T : class
{
    public Preconditions? Preconditions { get; init; }

    /// <summary>
    /// Compares the precondition with Result's last-modified time; a mismatch records 412.
    /// </summary>
    public bool CheckPrecondition()
    {
        if (Preconditions is not null && !Preconditions.Matches(ResourceProperty.Get<DateTimeOffset>(Result, "LastModified")))
        {
            Problem(null, "The provided precondition did not match the current resource.", StatusCodes.Status412PreconditionFailed);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Refuses system resources and resources defined by a deployed model.
    /// </summary>
    public bool ValidateRestrictedResource()
    {
        var detail = ResourceProperty.GetRestrictedDetail(Key, Result);
        if (detail is null)
        {
            return true;
        }
        Problem("RestrictedResource", detail, StatusCodes.Status400BadRequest);
        return false;
    }

    public virtual void NotFound()
    {
        NotFound($"Unable to find a resource with key '{Key}'.");
    }

    public void DependencyConflict(string detail)
    {
        Problem("DependencyConflict", detail, StatusCodes.Status409Conflict);
    }
}
