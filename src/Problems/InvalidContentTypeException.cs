/*
 * Defines the exception for an invalid content type and its mapper. The mapper turns the exception
 * into a problem response with HTTP 400 and problem code InvalidContentType.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// As an InvalidOperationException subtype, it is also caught by handlers written for that base
/// type.
/// </summary>
internal sealed class InvalidContentTypeException : InvalidOperationException
{
    public InvalidContentTypeException()
    {
    }

    public InvalidContentTypeException(string message)
        : base(message)
    {
    }

    public InvalidContentTypeException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class InvalidContentTypeExceptionMapper : ExceptionMapper<InvalidContentTypeException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidContentType");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
