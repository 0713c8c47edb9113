/*
 * Maps allowed and restricted content type rules for properties that hold content or content
 * references, or arrays of them. Toward the public format, it turns stored
 * AllowedTypesValidationSettings or the EPiServer AllowedTypesAttribute into lists of public type
 * names, and for arrays it writes them onto Items. Toward the internal format, it resolves each
 * public name either to a content type GUID or to an internal base type name. It reports unknown
 * names as errors and marks the model invalid. Model classes are matched against the registered
 * content types through a dictionary that is built on first use and then cached.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Problems;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ContentType = EPiServer.DataAbstraction.ContentType;
using PropertyDataType = Dalnonix.Cms.Contracts.V1.Content.PropertyDataType;
using ContentData = EPiServer.Core.ContentData;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions
{
	internal class AllowedTypesValidationSettingsMapper : PropertyValidationSettingsMapper
	{
		private readonly ContentBaseTypeMapper _contentBaseTypeMapper;
		private readonly IContentTypeRepository _epiContentTypeRepository;
		private readonly IContentTypeBaseResolver _epiContentTypeBaseResolver;
		/// <summary>
		/// Built once from the repository on first access and reused for the life of the mapper.
		/// Content types without a ModelType are left out. ToDictionary throws if two content types
		/// share the same ModelType.
		/// </summary>
		private readonly Lazy<Dictionary<Type, ContentType>> _serverModelContentTypes;

		public AllowedTypesValidationSettingsMapper(ContentBaseTypeMapper contentBaseTypeMapper,
		IContentTypeRepository epiContentTypeRepository,
		IContentTypeBaseResolver epiContentTypeBaseResolver)
		{
			_contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));
			_epiContentTypeRepository = epiContentTypeRepository ?? throw new ArgumentNullException(nameof(epiContentTypeRepository));
			_epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));

			_serverModelContentTypes = new Lazy<Dictionary<Type, ContentType>>(
				() => epiContentTypeRepository.List().Where(x => x.ModelType != null).ToDictionary(x => x.ModelType));
		}

		/// <summary>
		/// An array is accepted only when Items is present and holds content or content references.
		/// Any other property type, or an array without Items, is rejected.
		/// </summary>
		public override bool CanMap(ContentTypeProperty property) => property.Type switch
		{
			PropertyDataType.Array => property.Items is not null && (
				property.Items.Type == PropertyDataType.ContentReference ||
				property.Items.Type == PropertyDataType.Content),
			PropertyDataType.ContentReference or PropertyDataType.Content => true,
			_ => false,
		};

		public override IEnumerable<IPropertyValidationSettings> MapToInternal(ContentTypeProperty property, PropertyValidationSettingsMappingContext context)
		{
			// A single internal setting holds both lists, so a non-empty value in either list
			// marks both names as processed. For example, AllowedTypes ["article"] with an empty
			// RestrictedTypes still claims RestrictedTypes.
			if (property.AllowedTypes.Count > 0 || property.RestrictedTypes.Count > 0)
			{
				context.ProcessedSettings.Add(nameof(ContentTypeProperty.AllowedTypes));
				context.ProcessedSettings.Add(nameof(ContentTypeProperty.RestrictedTypes));
				yield return MapToInternal(property.AllowedTypes, property.RestrictedTypes, context);
			}

			// Item-level lists produce a second, separate internal setting under the
			// "Items."-prefixed keys that EnsureProcessedValidations checks.
			if (property.Items is not null)
			{
				if (property.Items.AllowedTypes.Count > 0 || property.Items.RestrictedTypes.Count > 0)
				{
					context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ContentTypeProperty.AllowedTypes)}");
					context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ContentTypeProperty.RestrictedTypes)}");
					yield return MapToInternal(property.Items.AllowedTypes, property.Items.RestrictedTypes, context);
				}
			}
		}

		protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
		{
			if (validationSetting is AllowedTypesValidationSettings allowedTypesSettings)
				AssignRestrictions(property, MapToPublic(allowedTypesSettings.AllowedTypes), MapToPublic(allowedTypesSettings.RestrictedTypes));
		}

		protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
		{
			if (serverModelAttribute is EPiServer.DataAnnotations.AllowedTypesAttribute allowedTypesAttribute)
				AssignRestrictions(
					property,
					[.. MapToPublic(allowedTypesAttribute.AllowedTypes)],
					[.. MapToPublic(allowedTypesAttribute.RestrictedTypes)]);
		}

		/// <summary>
		/// For an array with Items, the lists go onto Items and the top-level lists stay untouched.
		/// Each call replaces the earlier lists, so if several settings match, the last one wins.
		/// </summary>
		static void AssignRestrictions(ContentTypeProperty property, IList<string> allowedTypes, IList<string> restrictedTypes)
		{
			if (property.Type == PropertyDataType.Array && property.Items is not null)
			{
				property.Items.AllowedTypes = allowedTypes;
				property.Items.RestrictedTypes = restrictedTypes;
				return;
			}
			property.AllowedTypes = allowedTypes;
			property.RestrictedTypes = restrictedTypes;
		}

		// EPi uses one validation for both allowed and restricted types
		public AllowedTypesValidationSettings MapToInternal(IEnumerable<string> allowedTypes, IEnumerable<string> restrictedTypes, PropertyValidationSettingsMappingContext context)
		{
			// Both lists are always resolved, so invalid names from the allowed list and from the
			// restricted list are gathered together into one error pass.
			var invalidCandidates = new HashSet<string>();
			var allowedCandidates = allowedTypes.ToList();
			if (!TryResolveContentOrBaseTypes(allowedCandidates, out var allowedTypeNames, out var allowedTypeGuids, out var invalidAllowedTypes))
				invalidCandidates.AddRange(invalidAllowedTypes);

			var restrictedCandidates = restrictedTypes.ToList();
			if (!TryResolveContentOrBaseTypes(restrictedCandidates, out var restrictedTypeNames, out var restrictedTypeGuids, out var invalidRestrictedTypes))
				invalidCandidates.AddRange(invalidRestrictedTypes);

			if (invalidCandidates.Count > 0)
			{
				// The error path is built from context.Key rather than context.Path, and an array
				// property gets an extra ".items" segment. For example, key "tags" on an array
				// gives "properties.tags.items".
				var path = context.ContentType.Properties[context.Key].Type == PropertyDataType.Array ? $"properties.{context.Key}.items" : $"properties.{context.Key}";
				context.AddErrors(ExtractErrors(path, [.. invalidAllowedTypes], [.. invalidRestrictedTypes]));
				context.InvalidModel();
				// Returns an empty settings object instead of nothing, so the caller still yields
				// one setting even when the model has been marked invalid.
				return new AllowedTypesValidationSettings();
			}

			var allowedTypesSettings = new AllowedTypesValidationSettings
			{
				AllowedTypes = allowedTypeNames.ToList(),
				RestrictedTypes = restrictedTypeNames.ToList()
			};

			// Names that resolved to base types go into AllowedTypes, and names that resolved to
			// concrete content types are stored only by GUID.
			if (allowedTypeGuids.Count > 0)
				allowedTypesSettings.AllowedContentTypeGuids.AddRange(allowedTypeGuids);

			if (restrictedTypeGuids.Count > 0)
				allowedTypesSettings.RestrictedContentTypeGuids.AddRange(restrictedTypeGuids);

			return allowedTypesSettings;
		}

		/// <summary>
		/// A null sequence yields an empty list instead of throwing.
		/// </summary>
		private List<string> MapToPublic(IEnumerable<string> contentTypes)
			=> contentTypes?.Select(MapToPublic).ToList() ?? [];

		/// <summary>
		/// A name the base-type mapper recognises comes out in lower case, and any other name
		/// passes through unchanged as a content type name.
		/// </summary>
		private string MapToPublic(string contentType)
		{
			if (_contentBaseTypeMapper.TryMapToPublic(contentType, out var contentBaseType))
				return contentBaseType.ToString().ToLowerInvariant();

			return contentType;
		}

		private string MapToInternal(string contentType)
		{
			if (_contentBaseTypeMapper.TryMapToInternal(contentType, out var contentBaseType))
				return contentBaseType.ToString().ToLowerInvariant();

			return contentType;
		}

		/// <summary>
		/// Each model type is tried in this order: a registered content type with exactly that
		/// model class gives its name, then a known base type gives the public base type, and
		/// otherwise every registered content type whose model class derives from it gives its
		/// name. A type matching none of these yields nothing.
		/// </summary>
		private IEnumerable<string> MapToPublic(Type[] serverModelTypes)
		{
			if (serverModelTypes.Length == 1)
			{
				// ContentData is the common ancestor for both content and content types.
				// It doesn't make sense to use ContentData since we can't use it for anything
				if (serverModelTypes[0] == typeof(ContentData) ||
					serverModelTypes[0] == typeof(IContentData))
					yield break;
			}

			foreach (var modelType in serverModelTypes)
			{
				if (_serverModelContentTypes.Value.TryGetValue(modelType, out var contentType))
					yield return MapToPublic(contentType.Name);
				else
				{
					var baseType = _epiContentTypeBaseResolver.Resolve(modelType);
					if (baseType != ContentTypeBase.Undefined)
						yield return _contentBaseTypeMapper.MapToPublic(baseType).ToString();
					else
					{
						// Since content types can have model classes as base types, we need to ensure that derived classes are supported
						foreach (var serverModelContentType in _serverModelContentTypes.Value.Values)
						{
							if (modelType.IsAssignableFrom(serverModelContentType.ModelType))
								yield return MapToPublic(serverModelContentType.Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Null or empty candidates are skipped and are not treated as invalid. Duplicates collapse
		/// because all three outputs are sets. Returns false when at least one name resolved
		/// through the base resolver but could not be loaded as a content type.
		/// </summary>
		private bool TryResolveContentOrBaseTypes(
			IList<string> candidates,
			out ISet<string> validTypeNames,
			out ISet<Guid> validTypeGuids,
			out ISet<string> invalidCandidates)
		{
			validTypeNames = new HashSet<string>();
			validTypeGuids = new HashSet<Guid>();
			invalidCandidates = new HashSet<string>();
			foreach (var candidate in candidates)
			{
				// Names the base resolver does not resolve are never reported as invalid. They are
				// kept as names after passing through MapToInternal.
				if (string.IsNullOrEmpty(candidate))
					continue;

				if (_epiContentTypeBaseResolver.Resolve(candidate) != null)
				{
					var contentType = _epiContentTypeRepository.Load(candidate);
					if (contentType is not null)
						validTypeGuids.Add(contentType.GUID);
					else
						invalidCandidates.Add(candidate);
				}
				else
					validTypeNames.Add(MapToInternal(candidate));
			}

			return invalidCandidates.Count == 0;
		}

		/// <summary>
		/// Produces at most two errors, one per list, each naming all the bad values. For example,
		/// invalid allowed types "a" and "b" give "'a', 'b'" at "{path}.allowedTypes".
		/// </summary>
		private static List<ErrorDetail> ExtractErrors(string path, IList<string> invalidAllowedTypes, IList<string> invalidRestrictedTypes)
		{
			var errors = new List<ErrorDetail>();
			if (invalidAllowedTypes != null && invalidAllowedTypes.Count > 0)
			{
				const string propertyName = "allowedTypes";
				errors.Add(
					$"The {propertyName} field contains one or more invalid content types: '{string.Join("', '", invalidAllowedTypes)}'.",
					$"{path}.{propertyName}");
			}
			if (invalidRestrictedTypes != null && invalidRestrictedTypes.Count > 0)
			{
				const string propertyName = "restrictedTypes";
				errors.Add(
					$"The {propertyName} field contains one or more invalid content types: '{string.Join("', '", invalidRestrictedTypes)}'.",
					$"{path}.{propertyName}");
			}

			return errors;
		}
	}
}
