/*
 * Maps the access-denied exception to a problem response with HTTP status 403 Forbidden, setting
 * no problem code.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

internal sealed class AccessDeniedExceptionMapper : ExceptionMapper<AccessDeniedException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.Status = StatusCodes.Status403Forbidden;
    }
}
