/*
 * Stand-in for the CMS framework: checks a validation rule before it is stored.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Validation;

public interface IPropertyValidationSettingsValidator
{
    void Validate(PropertyDefinition propertyDefinition, IPropertyValidationSettings settings, PropertyValidationSettingsValidatorOptions options);
}
