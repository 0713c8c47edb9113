using System.Collections.Generic;
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

/// <summary>
/// Property validation settings mapper for <see cref="PropertyDataType.Float"/> list properties 
/// </summary>
/// <seealso cref="ListPropertyValidationSettingsMapper" />
internal class FloatListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper
{
	/// <inheritdoc />
	public override bool CanMap(ArrayItem items) => items.Type == PropertyDataType.Float;

	/// <inheritdoc />
	protected override IEnumerable<IPropertyValidationSettings> MapToInternal(ArrayItem items, PropertyValidationSettingsMappingContext context)
	{
		// These names are recorded once the iterator is enumerated, whether or not a settings
		// object follows.
		context.ProcessedSettings.Add("Items.Minimum");
		context.ProcessedSettings.Add("Items.Maximum");

		var maximum = (double?)items.Maximum;
		var minimum = (double?)items.Minimum;

		// A single bound is enough: with only Minimum 0.5, the result has Minimum 0.5 and a null
		// Maximum.
		if (maximum.HasValue || minimum.HasValue)
		{
			yield return new ItemRangeFloatNumberValidationSettings
			{
				Maximum = maximum,
				Minimum = minimum
			};
		}
	}

	/// <inheritdoc />
	protected override void MapToPublic(ArrayItem items, IPropertyValidationSettings validationSetting)
	{
		if (validationSetting is ItemRangeFloatNumberValidationSettings settings)
		{
			items.Minimum = settings.Minimum;
			items.Maximum = settings.Maximum;
		}
	}

	/// <inheritdoc />
	protected override void MapToPublic(ArrayItem items, ValidationAttribute serverModelAttribute)
	{
		if (serverModelAttribute is ItemRangeAttribute itemRangeAttribute)
		{
			// Range attributes over other operand types, such as int, leave the items unchanged.
			if (itemRangeAttribute.OperandType == typeof(System.Double) || itemRangeAttribute.OperandType == typeof(System.Single))
			{
				items.Minimum = FloatPropertyValidationSettingsMapper.ToDouble(itemRangeAttribute.Minimum, itemRangeAttribute.ConvertValueInInvariantCulture);
				items.Maximum = FloatPropertyValidationSettingsMapper.ToDouble(itemRangeAttribute.Maximum, itemRangeAttribute.ConvertValueInInvariantCulture);
			}
		}
	}
}
