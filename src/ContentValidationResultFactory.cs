/*
 * Builds a validation result from an operation context's errors, marking it valid only when there
 * are none.
 */
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content;

internal static class ContentValidationResultFactory
{
    public static ContentValidationResult Create(OperationContext context)
    {
        // Copied once so the count and the list agree.
        List<ErrorDetail> allErrors = [.. context.AllErrors];
        return new ContentValidationResult
        {
            Valid = allErrors.Count == 0,
            Errors = allErrors
        };
    }
}
