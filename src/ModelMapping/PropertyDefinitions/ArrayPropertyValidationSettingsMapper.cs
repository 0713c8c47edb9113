/*
 * Maps item-count limits for any array property between the public MinItems and MaxItems values
 * and EPiServer LengthValidationSettings. On the public side it also reads the limits from
 * MinLength, MaxLength and ListItems attributes on the model class.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions
{
	internal class ArrayPropertyValidationSettingsMapper : PropertyValidationSettingsMapper
	{
		public override bool CanMap(ContentTypeProperty property)
			=> property.Type == PropertyDataType.Array;

		protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
		{
			// The exact type check skips classes derived from LengthValidationSettings, so only
			// the base settings type sets the item counts.
			if (validationSetting is LengthValidationSettings lengthSettings && lengthSettings.GetType() == typeof(LengthValidationSettings))
			{
				property.MinItems = lengthSettings.Minimum;
				property.MaxItems = lengthSettings.Maximum;
			}
		}

		protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
		{
			switch (serverModelAttribute)
			{
				case MinLengthAttribute minLengthAttribute:
					property.MinItems = minLengthAttribute.Length;
					break;
				case MaxLengthAttribute maxLengthAttribute:
					property.MaxItems = maxLengthAttribute.Length;
					break;
				// ListItemsAttribute sets both limits at once and overwrites any value that an
				// earlier MinLength or MaxLength attribute wrote.
				case EPiServer.DataAnnotations.ListItemsAttribute listItemsAttribute:
					property.MinItems = listItemsAttribute.Minimum;
					property.MaxItems = listItemsAttribute.Maximum;
					break;
			}
		}

		public override IEnumerable<IPropertyValidationSettings> MapToInternal(ContentTypeProperty property, PropertyValidationSettingsMappingContext context)
		{
			// One limit is enough to claim both names and emit one setting. The missing limit
			// stays null in that setting.
			if (property.MinItems.HasValue || property.MaxItems.HasValue)
			{
				context.ProcessedSettings.Add(nameof(ContentTypeProperty.MinItems));
				context.ProcessedSettings.Add(nameof(ContentTypeProperty.MaxItems));
				yield return new LengthValidationSettings
				{
					Minimum = property.MinItems,
					Maximum = property.MaxItems,
				};
			}
		}
	}
}
