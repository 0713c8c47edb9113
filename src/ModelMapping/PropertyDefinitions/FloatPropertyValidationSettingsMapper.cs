using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
internal class FloatPropertyValidationSettingsMapper : PropertyValidationSettingsMapper
{
    public override bool CanMap(ContentTypeProperty property)
        => property.Type == PropertyDataType.Float;

    public override IEnumerable<IPropertyValidationSettings> MapToInternal(
        ContentTypeProperty property,
        PropertyValidationSettingsMappingContext context)
    {
        // Both names are added before the early exit, so they are recorded even when no setting is
        // produced.
        context.ProcessedSettings.Add(nameof(ContentTypeProperty.Minimum));
        context.ProcessedSettings.Add(nameof(ContentTypeProperty.Maximum));

        // Nothing is yielded when both bounds are absent. A single bound still yields a setting
        // with the other side null, so Minimum 0 with no Maximum gives a range open at the top.
        if (property.Maximum is null && property.Minimum is null)
        {
            yield break;
        }

        yield return new RangeFloatNumberValidationSettings
        {
            Maximum = property.Maximum is not null ? (double?)property.Maximum.Value : null,
            Minimum = property.Minimum is not null ? (double?)property.Minimum.Value : null
        };
    }

    protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is RangeFloatNumberValidationSettings rangeFloatNumberValidationSettings)
        {
            // Both bounds are always assigned, so a null internal bound clears whatever value the
            // public property already held.
            property.Minimum = rangeFloatNumberValidationSettings.Minimum is not null ? (PropertyMatchedValue?)rangeFloatNumberValidationSettings.Minimum.Value : null;
            property.Maximum = rangeFloatNumberValidationSettings.Maximum is not null ? (PropertyMatchedValue?)rangeFloatNumberValidationSettings.Maximum.Value : null;
        }
    }

    protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is RangeAttribute attribute)
        {
            // Range attributes with any other operand type, such as int, are ignored by this
            // mapper.
            if (attribute.OperandType == typeof(double) || attribute.OperandType == typeof(float))
            {
                property.Minimum = ToDouble(attribute.Minimum, attribute.ConvertValueInInvariantCulture) is double minimumValue ? (PropertyMatchedValue?)minimumValue : null;
                property.Maximum = ToDouble(attribute.Maximum, attribute.ConvertValueInInvariantCulture) is double maximumValue ? (PropertyMatchedValue?)maximumValue : null;
            }
        }
    }

    /// <summary>
    /// A double is returned as is and a float is widened. A string is parsed by the double
    /// TypeConverter, using invariant culture when the attribute asks for it, so "1.5" then reads
    /// as one and a half on any server culture. Any other type gives null, and text the converter
    /// cannot parse throws instead of returning null.
    /// </summary>
    internal static double? ToDouble(object value, bool convertInvariant)
    {
        if (value is double doubleValue)
        {
            return doubleValue;
        }

        if (value is float floatValue)
        {
            return floatValue;
        }

        if (value is string valueAsString)
        {
            var converter = TypeDescriptor.GetConverter(typeof(double));

            return (double?)(convertInvariant
                ? converter.ConvertFromInvariantString(valueAsString)
                : converter.ConvertFromString(valueAsString));
        }

        return null;
    }
}
