/*
 * Stand-in for the CMS framework: a validation rule stored for a property definition.
 */
namespace EPiServer.Validation;

public interface IPropertyValidationSettings
{
    DateTime? Saved { get; set; }
}
