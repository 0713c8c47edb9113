/*
 * Defines the exception for an invalid property format and its mapper. The mapper turns the
 * exception into a problem response with HTTP 400 and problem code InvalidPropertyFormat.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// Because it derives from InvalidOperationException, any catch of that base type also catches it.
/// </summary>
internal sealed class InvalidPropertyFormatException : InvalidOperationException
{
    public InvalidPropertyFormatException()
    {
    }

    public InvalidPropertyFormatException(string message)
        : base(message)
    {
    }

    public InvalidPropertyFormatException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class InvalidPropertyFormatExceptionMapper : ExceptionMapper<InvalidPropertyFormatException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidPropertyFormat");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
