/*
 * Maps Minimum and Maximum on the item definition of an integer array property to and from
 * ItemRangeNumberValidationSettings. It also reads item bounds from ItemRangeAttribute on
 * server-defined models. The list base class passes the property's Items here, so every member
 * works on the ArrayItem rather than on the whole property.
 */
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
internal class IntegerListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper
{
    public override bool CanMap(ArrayItem items)
        => items.Type == PropertyDataType.Integer;

    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        ArrayItem items,
        PropertyValidationSettingsMappingContext context)
    {
        // The keys carry an "Items." prefix, giving for example "Items.Minimum". This keeps them
        // apart from the top-level "Minimum" that the scalar mappers record.
        context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ArrayItem.Minimum)}");
        context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ArrayItem.Maximum)}");

        var maximum = items.Maximum is not null ? (int?)items.Maximum.Value : null;
        var minimum = items.Minimum is not null ? (int?)items.Minimum.Value : null;

        // No setting is yielded when both bounds are absent. A single bound yields a range whose
        // other side is null.
        if (maximum is not null || minimum is not null)
        {
            yield return new ItemRangeNumberValidationSettings
            {
                Maximum = maximum,
                Minimum = minimum
            };
        }
    }

    protected override void MapToPublic(ArrayItem items, IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is ItemRangeNumberValidationSettings rangeNumberValidationSettings)
        {
            // Both bounds are always written, so a missing internal bound clears the matching
            // public value.
            items.Minimum = rangeNumberValidationSettings.Minimum is not null ? (PropertyMatchedValue?)rangeNumberValidationSettings.Minimum.Value : null;
            items.Maximum = rangeNumberValidationSettings.Maximum is not null ? (PropertyMatchedValue?)rangeNumberValidationSettings.Maximum.Value : null;
        }
    }

    protected override void MapToPublic(ArrayItem items, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is ItemRangeAttribute rangeAttribute)
        {
            // Only int operand types are read. Conversion reuses the scalar integer mapper's
            // ToInt32, so string bounds are parsed the same way for items as for single
            // properties.
            if (rangeAttribute.OperandType == typeof(int))
            {
                items.Minimum = IntegerPropertyValidationSettingsMapper.ToInt32(rangeAttribute.Minimum, rangeAttribute.ConvertValueInInvariantCulture) is int minimumValue ? (PropertyMatchedValue?)minimumValue : null;
                items.Maximum = IntegerPropertyValidationSettingsMapper.ToInt32(rangeAttribute.Maximum, rangeAttribute.ConvertValueInInvariantCulture) is int maximumValue ? (PropertyMatchedValue?)maximumValue : null;
            }
        }
    }
}
