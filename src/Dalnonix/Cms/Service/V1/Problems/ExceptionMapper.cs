/*
 * Base of the exception mappers. A mapper registered with AddExceptionMapper sets the status and
 * problem code for its exception type; ExceptionMapperFilter fills in the rest of the response.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems;

public abstract class ExceptionMapper<TException> : IExceptionMapper
    where TException : Exception
{
    Type IExceptionMapper.ExceptionType => typeof(TException);

    public abstract void MapException(ProblemDetails problem);
}

/// <summary>
/// Non-generic view of a mapper, so the filter can pick one by exception type.
/// </summary>
internal interface IExceptionMapper
{
    Type ExceptionType { get; }

    void MapException(ProblemDetails problem);
}
