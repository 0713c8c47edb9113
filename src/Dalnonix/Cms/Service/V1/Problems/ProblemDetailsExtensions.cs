/*
 * Writes the two members the API adds to every problem response: the problem code ("code") and the
 * list of error details ("errors").
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems;

public static class ProblemDetailsExtensions
{
    public const string CodeKey = "code";
    public const string ErrorsKey = "errors";

    public static void ProblemCode(this ProblemDetails problem, string code)
    {
        problem.Extensions[CodeKey] = code;
    }

    public static void ProblemErrors(this ProblemDetails problem, IEnumerable<ErrorDetail> errors)
    {
        problem.Extensions[ErrorsKey] = errors.ToList();
    }
}
