/*
 * Collects validation rules for one content type property and converts them in both directions by
 * handing the work to every registered per-rule mapper whose CanMap accepts the property. Toward
 * the public format, the rules come either from the stored EPiServer validation settings of a
 * property definition or from the ValidationAttribute instances on a model class property. Toward
 * the internal format, each mapper yields internal settings and records the public setting names
 * it consumed in the shared context.ProcessedSettings set. After all mappers have run, every
 * public setting that is set but that no mapper claimed is reported as a model error. That check
 * only works if the mappers have run first.
 */
using EPiServer.DataAbstraction;
using Microsoft.Extensions.Logging;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping
{
	internal class ValidationSettingsMapper
	{
		private readonly EPiServer.Validation.IPropertyValidationSettingsRepository _epiRepository;
		/// <summary>
		/// The mappers are kept in the order they were injected. That order fixes the order of the
		/// internal settings and decides which mapper writes last when two of them set the same
		/// public field.
		/// </summary>
		private readonly List<PropertyValidationSettingsMapper> _propertyMappers;

		/// <summary>
		/// Leaves both fields null. MapToInternal is not virtual and reads _propertyMappers, so a
		/// working instance needs the public constructor.
		/// </summary>
		protected ValidationSettingsMapper() { }

		public ValidationSettingsMapper(
			EPiServer.Validation.IPropertyValidationSettingsRepository epiRepository,
			IEnumerable<PropertyValidationSettingsMapper> propertyMappers)
		{
			_epiRepository = epiRepository ?? throw new ArgumentNullException(nameof(epiRepository));
			// ToList enumerates the injected sequence once, so later calls all see the same fixed
			// set of mappers.
			_propertyMappers = propertyMappers?.ToList() ?? throw new ArgumentNullException(nameof(propertyMappers));
		}

		public virtual void MapToPublic(ContentTypeProperty contentTypeProperty, PropertyDefinition propertyDefinition)
		{
			// The stored settings are listed once for the property definition and the same
			// collection is passed to every mapper that accepts the property.
			var validationSettings = _epiRepository.List(propertyDefinition);
			foreach (var mapper in _propertyMappers.Where(x => x.CanMap(contentTypeProperty)))
				mapper.MapToPublic(contentTypeProperty, validationSettings);
		}

		public virtual void MapToPublic(ContentTypeProperty contentTypeProperty, System.Type modelType, string propertyName)
		{
			// Only public instance properties are found. If the name does not match one, the
			// method returns without mapping anything and without any error.
			var propertyInfo = modelType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
			if (propertyInfo is null)
				return;

			// Returns every attribute assignable to ValidationAttribute, so subclasses such as
			// MinLengthAttribute or the EPiServer allowed-types attribute reach the mappers, and
			// each mapper picks out the kinds it knows.
			var serverModelValidationAttributes = propertyInfo.GetCustomAttributes<ValidationAttribute>();
			foreach (var mapper in _propertyMappers.Where(x => x.CanMap(contentTypeProperty)))
				mapper.MapToPublic(contentTypeProperty, serverModelValidationAttributes);
		}

		public void MapToInternal(PropertyValidationSettingsMappingContext context)
		{
			// The mappers yield their settings lazily and add to ProcessedSettings while they do
			// so. ToList forces every iterator to finish before EnsureProcessedValidations reads
			// that set, and without it every setting would look unclaimed.
			context.Internal = _propertyMappers.Where(x => x.CanMap(context.Public))
				.SelectMany(mapper => mapper.MapToInternal(context.Public, context))
				.ToList();

			// Must run after the list above has been built, because it only reports settings whose
			// names are absent from ProcessedSettings.
			EnsureProcessedValidations(context);
		}

		/// <summary>
		/// Each check pairs a "value is set" test with a lookup of the exact key a mapper adds when
		/// it consumes that setting. A mapper that handles a setting but adds a different key
		/// causes a false error. A setting that is null, empty or has a zero count is never
		/// reported.
		/// </summary>
		private void EnsureProcessedValidations(PropertyValidationSettingsMappingContext context)
		{
			// For example, an array whose Items.Type is ContentReference produces "array of type
			// 'ContentReference'". A property without Items produces "type '…'" with its own Type.
			static string ReadableType(ContentTypeProperty property)
				=> property.Items is null ? $"type '{property.Type}'" : $"array of type '{property.Items.Type}'";

			var publicProperty = context.Public;

			// If Path were "properties.teaser", an unclaimed allowed-types list would be reported
			// at "properties.teaser.AllowedTypes".
			if (publicProperty.AllowedTypes.Count > 0 && !context.ProcessedSettings.Contains(nameof(publicProperty.AllowedTypes)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.AllowedTypes)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.AllowedTypes)}");
			}
			if (publicProperty.Maximum.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.Maximum)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.Maximum)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.Maximum)}");
			}
			if (publicProperty.MaxItems.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.MaxItems)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.MaxItems)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.MaxItems)}");
			}
			if (publicProperty.MaxLength.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.MaxLength)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.MaxLength)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.MaxLength)}");
			}
			if (publicProperty.Minimum.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.Minimum)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.Minimum)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.Minimum)}");
			}
			if (publicProperty.MinItems.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.MinItems)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.MinItems)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.MinItems)}");
			}
			if (publicProperty.MinLength.HasValue && !context.ProcessedSettings.Contains(nameof(publicProperty.MinLength)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.MinLength)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.MinLength)}");
			}
			// An empty pattern string counts as unset, like a null one.
			if (!string.IsNullOrEmpty(publicProperty.Pattern) && !context.ProcessedSettings.Contains(nameof(publicProperty.Pattern)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.Pattern)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.Pattern)}");
			}
			if (publicProperty.RestrictedTypes.Count > 0 && !context.ProcessedSettings.Contains(nameof(publicProperty.RestrictedTypes)))
			{
				context.AddModelError(
					$"The setting '{nameof(publicProperty.RestrictedTypes)}' is not supported on {ReadableType(publicProperty)}.",
					$"{context.Path}.{nameof(publicProperty.RestrictedTypes)}");
			}

			// Item-level settings are keyed with an "Items." prefix, such as "Items.MaxLength", so
			// claiming the top-level MaxLength does not also claim the item one. There are no
			// item-level MinItems or MaxItems checks.
			if (publicProperty.Items is not null)
			{
				if (publicProperty.Items.AllowedTypes.Count > 0 && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.AllowedTypes)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.AllowedTypes)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.AllowedTypes)}");
				}
				if (publicProperty.Items.Maximum.HasValue && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Maximum)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Maximum)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Maximum)}");
				}
				if (publicProperty.Items.MaxLength.HasValue && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MaxLength)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MaxLength)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MaxLength)}");
				}
				if (publicProperty.Items.Minimum.HasValue && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Minimum)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Minimum)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Minimum)}");
				}
				if (publicProperty.Items.MinLength.HasValue && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MinLength)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MinLength)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.MinLength)}");
				}
				if (!string.IsNullOrEmpty(publicProperty.Items.Pattern) && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Pattern)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Pattern)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.Pattern)}");
				}
				if (publicProperty.Items.RestrictedTypes.Count > 0 && !context.ProcessedSettings.Contains($"{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.RestrictedTypes)}"))
				{
					context.AddModelError(
						$"The setting '{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.RestrictedTypes)}' is not supported on {ReadableType(publicProperty)}.",
						$"{context.Path}.{nameof(publicProperty.Items)}.{nameof(publicProperty.Items.RestrictedTypes)}");
				}
			}
		}
	}

	// Logger extension for ValidationSettingsMapper
	internal static partial class ValidationSettingsMapperLoggerExtensions
	{
		/// <summary>
		/// The source generator writes the body of this partial method, and the two parameters fill
		/// the ValidationType and PropertyName placeholders in order.
		/// </summary>
		[LoggerMessage(
			Level = LogLevel.Warning,
			Message = "Custom validation of type '{ValidationType}' is defined for property '{PropertyName}' which cant be mapped to content type property."
		)]
		public static partial void UnknownCustomValidation(
			this ILogger<ValidationSettingsMapper> logger,
			Type validationType,
			string propertyName
		);
	}
}
