/*
 * Defines the exception for an invalid property group and its mapper. The mapper turns the
 * exception into a problem response with HTTP 400 and problem code InvalidPropertyGroup.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// As an InvalidOperationException subtype, it is also caught by handlers for that base type.
/// </summary>
internal sealed class InvalidPropertyGroupException : InvalidOperationException
{
    public InvalidPropertyGroupException()
    {
    }

    public InvalidPropertyGroupException(string message)
        : base(message)
    {
    }

    public InvalidPropertyGroupException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class InvalidPropertyGroupExceptionMapper : ExceptionMapper<InvalidPropertyGroupException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidPropertyGroup");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
