/*
 * Stand-in for the CMS framework: stores the validation rules of property definitions.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Validation;

public interface IPropertyValidationSettingsRepository
{
    IEnumerable<IPropertyValidationSettings> List(PropertyDefinition propertyDefinition);

    /// <summary>Replaces the definition's rules.</summary>
    void Assign(PropertyDefinition propertyDefinition, IEnumerable<IPropertyValidationSettings> settings);

    void Clear(PropertyDefinition propertyDefinition);
}
