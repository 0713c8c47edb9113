/*
 * Stand-in for the CMS framework: one validation finding, on a property when PropertyName is set.
 */
namespace EPiServer.Validation;

public class ValidationError
{
    public ValidationErrorSeverity Severity { get; } = ValidationErrorSeverity.Error;

    public string ErrorMessage { get; set; } = string.Empty;

    public string? PropertyName { get; set; }
}
