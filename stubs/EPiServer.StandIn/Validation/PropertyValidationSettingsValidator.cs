/*
 * Stand-in for the CMS framework: checks that allowed and restricted types name known content
 * types (the valid names given, ignoring case) or content type bases. Other rules pass as they are.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;

namespace EPiServer.Validation;

public sealed class PropertyValidationSettingsValidator : IPropertyValidationSettingsValidator
{
    private readonly IContentTypeBaseResolver _baseResolver;

    public PropertyValidationSettingsValidator(IContentTypeBaseResolver baseResolver)
    {
        _baseResolver = baseResolver;
    }

    public void Validate(PropertyDefinition propertyDefinition, IPropertyValidationSettings settings, PropertyValidationSettingsValidatorOptions options)
    {
        if (settings is not AllowedTypesValidationSettings allowedTypes)
            return;

        var valid = options.ValidContentTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
        List<string> Invalid(IEnumerable<string> names) =>
            names.Where(n => !valid.Contains(n) && _baseResolver.Resolve(n) is null).ToList();

        var invalid = new[]
        {
            (Key: nameof(AllowedTypesValidationSettings.AllowedTypes), Names: Invalid(allowedTypes.AllowedTypes)),
            (Key: nameof(AllowedTypesValidationSettings.RestrictedTypes), Names: Invalid(allowedTypes.RestrictedTypes)),
        }.Where(x => x.Names.Count > 0).ToList();

        if (invalid.Count == 0)
            return;

        var first = invalid[0];
        var exception = new AllowedTypesValidationSettingsException(
            $"The property '{propertyDefinition.Name}' names unknown content types: '{string.Join("', '", first.Names)}'.",
            first.Key,
            first.Names);
        if (invalid.Count > 1)
        {
            foreach (var (key, names) in invalid)
                exception.Data[key] = $"The {char.ToLowerInvariant(key[0])}{key[1..]} field contains one or more invalid content types: '{string.Join("', '", names)}'.";
        }

        throw exception;
    }
}
