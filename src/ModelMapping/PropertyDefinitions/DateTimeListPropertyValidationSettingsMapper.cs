/*
 * Translates per-item date range limits of date-time list properties in both directions.
 * MapToInternal turns the items' public Minimum and Maximum into one
 * ItemRangeDateValidationSettings held in UTC. The two MapToPublic overloads copy limits back,
 * either from stored settings or from an ItemRangeAttribute. Attribute text goes through the
 * parser on DateTimePropertyValidationSettingsMapper, so single and list properties read range
 * text the same way.
 */
using System.Collections.Generic;
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

/// <summary>
/// Property validation settings mapper for <see cref="PropertyDataType.DateTime"/> list properties
/// </summary>
/// <seealso cref="ListPropertyValidationSettingsMapper" />
internal class DateTimeListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper
{
	/// <inheritdoc />
	public override bool CanMap(ArrayItem items) => items.Type == PropertyDataType.DateTime;

	/// <inheritdoc />
	protected override IEnumerable<IPropertyValidationSettings> MapToInternal(ArrayItem items, PropertyValidationSettingsMappingContext context)
	{
		// This method is an iterator, so these keys are recorded only once the result is
		// enumerated, but then they are recorded even when no settings object is produced.
		context.ProcessedSettings.Add("Items.Minimum");
		context.ProcessedSettings.Add("Items.Maximum");

		var maximum = (DateTimeOffset?)items.Maximum;
		var minimum = (DateTimeOffset?)items.Minimum;

		if (maximum.HasValue || minimum.HasValue)
		{
			// One open bound is allowed, and the other stays null. Each bound is stored in UTC, so
			// 10:00 at +02:00 becomes 08:00.
			yield return new ItemRangeDateValidationSettings
			{
				Maximum = maximum?.UtcDateTime,
				Minimum = minimum?.UtcDateTime,
			};
		}
	}

	/// <inheritdoc />
	protected override void MapToPublic(ArrayItem items, IPropertyValidationSettings validationSetting)
	{
		if (validationSetting is ItemRangeDateValidationSettings settings)
		{
			items.Minimum = settings.Minimum.ToDateTimeOffset();
			items.Maximum = settings.Maximum.ToDateTimeOffset();
		}
	}

	/// <inheritdoc />
	protected override void MapToPublic(
		ArrayItem items,
		ValidationAttribute serverModelAttribute
		)
	{
		if (serverModelAttribute is ItemRangeAttribute itemRangeAttribute && itemRangeAttribute.OperandType == typeof(System.DateTime))
		{
			items.Minimum = DateTimePropertyValidationSettingsMapper.ToDateTimeOffset(itemRangeAttribute.Minimum, itemRangeAttribute.ConvertValueInInvariantCulture);
			items.Maximum = DateTimePropertyValidationSettingsMapper.ToDateTimeOffset(itemRangeAttribute.Maximum, itemRangeAttribute.ConvertValueInInvariantCulture);
		}
	}
}
