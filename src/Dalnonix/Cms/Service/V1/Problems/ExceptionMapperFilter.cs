/*
 * MVC exception filter of the API. It turns an exception with a registered mapper (the nearest one
 * up the exception's type hierarchy) into a problem response: the mapper sets status and code, the
 * filter adds title, type and the exception message as detail. An InvalidModelException without a
 * mapper becomes a 400 InvalidModel problem with its errors. Anything else is left unhandled (500).
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Dalnonix.Cms.Service.V1.Problems;

internal sealed class ExceptionMapperFilter(IEnumerable<IExceptionMapper> mappers, ProblemDetailsFactory problemDetailsFactory) : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        var exception = context.Exception;
        var httpContext = context.HttpContext;
        ProblemDetails problem;

        var mapper = FindMapper(exception.GetType());
        if (mapper is not null)
        {
            var mapped = new ProblemDetails();
            mapper.MapException(mapped);
            problem = problemDetailsFactory.CreateProblemDetails(httpContext, mapped.Status ?? 500, detail: exception.Message);
            foreach (var (key, value) in mapped.Extensions)
            {
                problem.Extensions[key] = value;
            }
        }
        else if (exception is InvalidModelException invalidModel)
        {
            problem = problemDetailsFactory.CreateProblemDetails(httpContext, 400, detail: invalidModel.Message);
            problem.ProblemCode(ProblemType.InvalidModel);
            problem.ProblemErrors(invalidModel.Errors);
        }
        else
        {
            return;
        }

        context.Result = new ObjectResult(problem)
        {
            StatusCode = problem.Status,
            ContentTypes = { "application/problem+json" },
        };
        context.ExceptionHandled = true;
    }

    private IExceptionMapper? FindMapper(Type? exceptionType)
    {
        for (; exceptionType is not null; exceptionType = exceptionType.BaseType)
        {
            var mapper = mappers.LastOrDefault(m => m.ExceptionType == exceptionType);
            if (mapper is not null)
            {
                return mapper;
            }
        }
        return null;
    }
}
