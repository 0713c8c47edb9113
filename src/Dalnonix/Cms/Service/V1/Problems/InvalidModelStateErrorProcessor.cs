/*
 * Turns model-state errors into the API's error form. JSON reader paths ("$.initialVersion.key")
 * become field paths ("initialVersion.key"), System.Text.Json type-mismatch messages become one
 * client-friendly message and the reader's position trailer is dropped. CreateProblemResult builds
 * the 400 InvalidModel problem for an invalid model state, for use as the API's
 * InvalidModelStateResponseFactory.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class InvalidModelStateErrorProcessor
{
    private const string ConversionErrorStart = "The JSON value could not be converted to ";
    private const string PathTrailerStart = " Path: ";

    public static string NormalizeErrorKey(string key)
    {
        if (key.StartsWith("$.", StringComparison.Ordinal))
        {
            return key[2..];
        }
        return key.StartsWith('$') ? key[1..] : key;
    }

    public static string ReplaceConversionErrorMessages(string message)
    {
        if (message.StartsWith(ConversionErrorStart, StringComparison.Ordinal))
        {
            return "The value did not match the expected type.";
        }
        var trailer = message.IndexOf(PathTrailerStart, StringComparison.Ordinal);
        return trailer > 0 && message.IndexOf("LineNumber:", trailer, StringComparison.Ordinal) > 0
            ? message[..trailer]
            : message;
    }

    public static IActionResult CreateProblemResult(ActionContext context)
    {
        var errors = new List<ErrorDetail>();
        foreach (var (key, entry) in context.ModelState)
        {
            foreach (var error in entry.Errors)
            {
                var message = string.IsNullOrEmpty(error.ErrorMessage) ? error.Exception?.Message ?? string.Empty : error.ErrorMessage;
                errors.Add(ReplaceConversionErrorMessages(message), NormalizeErrorKey(key));
            }
        }

        var factory = context.HttpContext.RequestServices.GetRequiredService<ProblemDetailsFactory>();
        var problem = factory.CreateProblemDetails(context.HttpContext, 400, detail: "One or more validation errors occurred.");
        problem.ProblemCode(ProblemType.InvalidModel);
        problem.ProblemErrors(errors);
        return new ObjectResult(problem)
        {
            StatusCode = problem.Status,
            ContentTypes = { "application/problem+json" },
        };
    }
}
