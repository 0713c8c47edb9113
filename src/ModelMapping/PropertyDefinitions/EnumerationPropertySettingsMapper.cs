/*
 * Carries lists of allowed choices between the public Enum lists and the internal
 * MultipleOptionsListSettings, whose ListOptions map each display name to the value as text. Going
 * in, the choices come from Items.Enum for array properties and from Enum otherwise. Coming out,
 * the text is kept for string types and parsed back into numbers for integer and float types, and
 * entries that do not parse are dropped.
 */
using System.Collections.Generic;
using EPiServer.Core.PropertySettings;
using EPiServer.SpecializedProperties.PropertySettings;
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Globalization;
using System.Linq;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

/// <summary>
/// Property settings mapper for Enumeration property type
/// </summary>
/// <seealso cref="PropertySettingsMapper" />
internal class EnumerationPropertySettingsMapper : PropertySettingsMapper
{
	/// <inheritdoc />
	public override void MapToInternal(PropertySettingsMappingContext context)
	{
		// Without an internal settings list there is nowhere to add the wrapper, so nothing is
		// mapped; null or empty choice lists also add nothing.
		if (context.Internal is null)
			return;

		IList<EnumerationValue>? enumValues;

		if (context.Public.Type == PropertyDataType.Array)
		{
			enumValues = context.Public.Items?.Enum;
			if (enumValues is not null && enumValues.Count > 0)
				context.Internal.Add(CreateEnumerationSettingsWrapper(context.Public.Items!.Enum!));
		}
		else
		{
			enumValues = context.Public.Enum;
			if (enumValues is not null && enumValues.Count > 0)
				context.Internal.Add(CreateEnumerationSettingsWrapper(context.Public.Enum!));
		}
	}

	/// <inheritdoc />
	public override void MapToPublic(ContentTypeProperty property, PropertySettingsContainer container)
	{
		// Both the wrapper found under the MultipleOptionsListSettings type and its inner settings
		// must match; otherwise the property keeps its current choices.
		if (container.GetSetting(typeof(MultipleOptionsListSettings)) is PropertySettingsWrapper enumWrapper &&
			enumWrapper.PropertySettings is MultipleOptionsListSettings multipleOptionsListSettings)
				MapToPublicEnumerationSetting(property, multipleOptionsListSettings);
	}

	/// <summary>
	/// Duplicate display names make ToDictionary throw, as would a null display name used as a key.
	/// Values become their invariant-culture text, so a choice 3 shown as Three is stored as Three
	/// to 3, and 1.5 keeps its point whatever the server's culture.
	/// </summary>
	private static PropertySettingsWrapper CreateEnumerationSettingsWrapper(IEnumerable<EnumerationValue> values)
	{
		return new PropertySettingsWrapper
		{
			PropertySettings = new MultipleOptionsListSettings
			{
				ListOptions = values.ToDictionary(x => x.DisplayName!, x => Convert.ToString(x.Value, CultureInfo.InvariantCulture)!)
			}
		};
	}

	private static void MapToPublicEnumerationSetting(ContentTypeProperty contentTypeProperty, MultipleOptionsListSettings listSettings)
	{
		// An array whose item type is not string, integer or float falls through to the checks
		// below, which never match the Array type, so its choices stay unset.
		if (contentTypeProperty.Type == PropertyDataType.Array && contentTypeProperty.Items is not null)
		{
			if (contentTypeProperty.Items.Type == PropertyDataType.String)
			{
				contentTypeProperty.Items.Enum = listSettings.ListOptions.Select(x => new EnumerationValue(x.Value, x.Key)).ToList();
				return;
			}
			// listSettings.ListOptions should be of string dataType => we can only convert the string to int or double
			if (contentTypeProperty.Items.Type == PropertyDataType.Integer)
			{
				contentTypeProperty.Items.Enum = ParseIntegerSettings(listSettings.ListOptions).ToList();
				return;
			}
			if (contentTypeProperty.Items.Type == PropertyDataType.Float)
			{
				contentTypeProperty.Items.Enum = ParseFloatSettings(listSettings.ListOptions).ToList();
				return;
			}
		}
		if (contentTypeProperty.Type == PropertyDataType.String)
		{
			contentTypeProperty.Enum = listSettings.ListOptions.Select(x => new EnumerationValue(x.Value, x.Key)).ToList();
			return;
		}
		// listSettings.ListOptions should be of string dataType => we can only convert the string to int or double
		if (contentTypeProperty.Type == PropertyDataType.Integer)
		{
			contentTypeProperty.Enum = ParseIntegerSettings(listSettings.ListOptions).ToList();
			return;
		}
		if (contentTypeProperty.Type == PropertyDataType.Float)
		{
			contentTypeProperty.Enum = ParseFloatSettings(listSettings.ListOptions).ToList();
			return;
		}
	}

	/// <summary>
	/// Parsing is lazy until the caller's ToList. With NumberStyles.Integer, text such as 42
	/// becomes 42, while 4.2 or 1,000 is skipped.
	/// </summary>
	private static IEnumerable<EnumerationValue> ParseIntegerSettings(IDictionary<string, string> values)
	{
		foreach (KeyValuePair<string, string> value in values)
		{
			if (Int32.TryParse(value.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
			{
				yield return new EnumerationValue(result, value.Key);
			}
		}
	}
	private static IEnumerable<EnumerationValue> ParseFloatSettings(IDictionary<string, string> values)
	{
		foreach (KeyValuePair<string, string> value in values)
		{
			// This overload allows decimals and thousands separators in invariant culture, so
			// 1,000.5 parses as 1000.5 and non-numeric text is skipped.
			if (Double.TryParse(value.Value, CultureInfo.InvariantCulture, out double result))
			{
				yield return new EnumerationValue(result, value.Key);
			}
		}
	}
}
