/*
 * Argument checks for list options: null throws ArgumentNullException, options that break their
 * data annotations (such as a negative page index) throw ArgumentException.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace Dalnonix.Cms.Service.V1.Models;

internal static class ArgumentExceptionExtensions
{
    public static void ThrowIfNullOrInvalid(this ListOptions? options, [CallerArgumentExpression(nameof(options))] string? paramName = null)
    {
        ArgumentNullException.ThrowIfNull(options, paramName);
        var results = new List<ValidationResult>();
        if (!Validator.TryValidateObject(options, new ValidationContext(options), results, validateAllProperties: true))
        {
            throw new ArgumentException(string.Join(" ", results.Select(r => r.ErrorMessage)), paramName);
        }
    }
}
