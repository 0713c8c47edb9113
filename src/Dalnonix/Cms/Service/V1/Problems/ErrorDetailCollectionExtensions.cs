/*
 * Adds a field error to a collection of error details in one call.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

public static class ErrorDetailCollectionExtensions
{
    public static void Add(this ICollection<ErrorDetail> errors, string detail, string? field)
    {
        errors.Add(new ErrorDetail { Detail = detail, Field = field });
    }
}
