/*
 * Defines the exception for an invalid property indexing type and its sealed mapper. The mapper
 * turns the exception into a problem response with HTTP 400 and problem code
 * InvalidPropertyIndexingType.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// Because it derives from InvalidOperationException, handlers for that base type catch it too.
/// </summary>
internal sealed class InvalidPropertyIndexingTypeException : InvalidOperationException
{
    public InvalidPropertyIndexingTypeException()
    {
    }

    public InvalidPropertyIndexingTypeException(string message)
        : base(message)
    {
    }

    public InvalidPropertyIndexingTypeException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal sealed class InvalidPropertyIndexingTypeExceptionMapper : ExceptionMapper<InvalidPropertyIndexingTypeException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidPropertyIndexingType");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
