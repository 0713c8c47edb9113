/*
 * Reads the errors out of a DataAnnotations ValidationException. A repository that reports several
 * errors puts its ValidationResult list in Value; otherwise the exception's own ValidationResult
 * gives one error per member name (an empty name when it has none).
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Problems;

public static class ValidationExceptionExtensions
{
    public static IEnumerable<(string PropertyName, string ErrorMessage)> ExtractValidationErrors(this ValidationException ex)
    {
        IEnumerable<ValidationResult> results = ex.Value as IEnumerable<ValidationResult> ?? [ex.ValidationResult];
        foreach (var result in results)
        {
            var message = result.ErrorMessage ?? ex.Message;
            var members = result.MemberNames.ToList();
            if (members.Count == 0)
            {
                yield return (string.Empty, message);
                continue;
            }
            foreach (var member in members)
            {
                yield return (member, message);
            }
        }
    }
}
