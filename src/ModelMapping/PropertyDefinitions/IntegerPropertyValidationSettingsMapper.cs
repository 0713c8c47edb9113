/*
 * Maps an integer property's Minimum and Maximum to a RangeNumberValidationSettings and back. It
 * also reads bounds from RangeAttributes whose operand type is int. MapToInternal records both
 * bound names in the context before deciding whether to yield anything. The MapToPublic overloads
 * then overwrite both public bounds from whichever source they receive. ToInt32 is internal and
 * static because the integer list mapper calls it for item range attributes as well.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
internal class IntegerPropertyValidationSettingsMapper : PropertyValidationSettingsMapper
{
    public override bool CanMap(ContentTypeProperty property)
        => property.Type == PropertyDataType.Integer;

    public override IEnumerable<IPropertyValidationSettings> MapToInternal(
        ContentTypeProperty property,
        PropertyValidationSettingsMappingContext context)
    {
        context.ProcessedSettings.Add(nameof(ContentTypeProperty.Minimum));
        context.ProcessedSettings.Add(nameof(ContentTypeProperty.Maximum));

        // Yields nothing when neither bound is set. A lone bound gives a range open on the other
        // side, for example Maximum 10 alone gives no lower limit.
        if (property.Maximum is null && property.Minimum is null)
        {
            yield break;
        }

        yield return new RangeNumberValidationSettings
        {
            Maximum = property.Maximum is not null ? (int?)property.Maximum.Value : null,
            Minimum = property.Minimum is not null ? (int?)property.Minimum.Value : null
        };
    }

    protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is RangeNumberValidationSettings rangeNumberValidationSettings)
        {
            // Both bounds are assigned together, so a null internal bound erases any existing
            // public bound.
            property.Minimum = rangeNumberValidationSettings.Minimum is not null ? (PropertyMatchedValue?)rangeNumberValidationSettings.Minimum.Value : null;
            property.Maximum = rangeNumberValidationSettings.Maximum is not null ? (PropertyMatchedValue?)rangeNumberValidationSettings.Maximum.Value : null;
        }
    }

    protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
    {
        // A RangeAttribute with another operand type, for example double, is ignored here.
        if (serverModelAttribute is RangeAttribute attribute && attribute.OperandType == typeof(int))
        {
            property.Minimum = ToInt32(attribute.Minimum, attribute.ConvertValueInInvariantCulture) is int minimumValue ? (PropertyMatchedValue?)minimumValue : null;
            property.Maximum = ToInt32(attribute.Maximum, attribute.ConvertValueInInvariantCulture) is int maximumValue ? (PropertyMatchedValue?)maximumValue : null;
        }
    }

    /// <summary>
    /// An int is returned unchanged and a string is parsed by the int TypeConverter, using
    /// invariant culture when requested. Any other type, including a long or a double, yields null.
    /// Text that is not a valid int, such as "1.5" or "3000000000", throws from the converter.
    /// </summary>
    internal static int? ToInt32(object value, bool convertInvariant)
    {
        if (value is int intValue)
        {
            return intValue;
        }

        if (value is string valueAsString)
        {
            var converter = TypeDescriptor.GetConverter(typeof(int));

            return (int?)(convertInvariant
                ? converter.ConvertFromInvariantString(valueAsString)
                : converter.ConvertFromString(valueAsString));
        }

        return null;
    }
}
