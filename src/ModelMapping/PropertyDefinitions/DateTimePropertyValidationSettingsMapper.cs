/*
 * Maps a single date-time property's Minimum and Maximum to and from a
 * RangeDateValidationSettings, converting bounds to UTC on the way in. On the way out it reads
 * either stored settings or a RangeAttribute whose operand type is DateTime. The static
 * ToDateTimeOffset helper parses that attribute's text bounds and is also used by the list mapper.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

/// <summary>
/// Property validation settings mapper for <see cref="PropertyDataType.DateTime"/> properties
/// </summary>
/// <seealso cref="PropertyValidationSettingsMapper" />
internal class DateTimePropertyValidationSettingsMapper : PropertyValidationSettingsMapper
{
	/// <inheritdoc />
	public override bool CanMap(ContentTypeProperty property) => property.Type == PropertyDataType.DateTime;

	/// <inheritdoc />
	public override IEnumerable<IPropertyValidationSettings> MapToInternal(ContentTypeProperty property, PropertyValidationSettingsMappingContext context)
	{
		// Runs only when the returned sequence is enumerated, and records both names even if both
		// bounds are null and nothing is yielded.
		context.ProcessedSettings.Add(nameof(property.Minimum));
		context.ProcessedSettings.Add(nameof(property.Maximum));

		var maximum = (DateTimeOffset?)property.Maximum;
		var minimum = (DateTimeOffset?)property.Minimum;

		if (property.Maximum is not null || property.Minimum is not null)
			yield return new RangeDateValidationSettings
			{
				Maximum = maximum?.UtcDateTime,
				Minimum = minimum?.UtcDateTime
			};
	}

	/// <inheritdoc />        
	protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
	{
		if (validationSetting is RangeDateValidationSettings settings)
		{
			property.Minimum = settings.Minimum.ToDateTimeOffset();
			property.Maximum = settings.Maximum.ToDateTimeOffset();
		}
	}

	/// <inheritdoc />
	protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
	{
		if (serverModelAttribute is RangeAttribute rangeAttribute && rangeAttribute.OperandType == typeof(System.DateTime))
		{
			property.Minimum = ToDateTimeOffset(rangeAttribute.Minimum, rangeAttribute.ConvertValueInInvariantCulture);
			property.Maximum = ToDateTimeOffset(rangeAttribute.Maximum, rangeAttribute.ConvertValueInInvariantCulture);
		}
	}

	/// <summary>
	/// Only string bounds are parsed; any other value, including null, gives null. The DateTime
	/// type converter uses invariant culture or the current culture, as the attribute asks, and
	/// text it cannot parse makes it throw rather than return null.
	/// </summary>
	internal static DateTimeOffset? ToDateTimeOffset(object? value, bool convertInvariant)
	{
		if (value is string val)
		{
			var converter = TypeDescriptor.GetConverter(typeof(System.DateTime));
			var convertedValue = convertInvariant ? converter.ConvertFromInvariantString(val) : converter.ConvertFromString(val);
			return ((System.DateTime?)convertedValue).ToDateTimeOffset();
		}
		return null;
	}
}
