/*
 * Defines the exception for an invalid property reference and its mapper. The mapper turns the
 * exception into a problem response with HTTP 400 and problem code InvalidPropertyReference.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// As an InvalidOperationException subtype, it is also caught by handlers written for that base
/// type.
/// </summary>
internal sealed class InvalidPropertyReferenceException : InvalidOperationException
{
    public InvalidPropertyReferenceException()
    {
    }

    public InvalidPropertyReferenceException(string message)
        : base(message)
    {
    }

    public InvalidPropertyReferenceException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class InvalidPropertyReferenceExceptionMapper : ExceptionMapper<InvalidPropertyReferenceException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidPropertyReference");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
