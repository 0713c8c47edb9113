/*
 * Defines the exception for an invalid content base type and its mapper. The mapper turns the
 * exception into a problem response with HTTP 400 and problem code InvalidBaseType.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// Because it derives from InvalidOperationException, handlers that catch that type also catch this
/// one.
/// </summary>
internal sealed class InvalidContentBaseTypeException : InvalidOperationException
{
    public InvalidContentBaseTypeException()
    {
    }

    public InvalidContentBaseTypeException(string message)
        : base(message)
    {
    }

    public InvalidContentBaseTypeException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class InvalidContentBaseTypeExceptionMapper : ExceptionMapper<InvalidContentBaseTypeException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.ProblemCode("InvalidBaseType");
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
