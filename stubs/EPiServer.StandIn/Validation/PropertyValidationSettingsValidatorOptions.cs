/*
 * Stand-in for the CMS framework: what a validation rule check accepts - the content type names
 * allowed and restricted types may name.
 */
namespace EPiServer.Validation;

public class PropertyValidationSettingsValidatorOptions
{
    public IEnumerable<string> ValidContentTypes { get; set; } = [];
}
