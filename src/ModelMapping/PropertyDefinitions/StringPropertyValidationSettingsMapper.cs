/*
 * Maps MinLength, MaxLength and Pattern of string and rich-text properties to
 * LengthValidationSettings and RegularExpressionValidationSettings and back. It also reads the
 * standard data-annotation length and regex attributes from server-defined models. Each
 * MapToPublic call handles a single setting or attribute and touches only its own fields, so
 * several calls together build the full public rule set.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions
{
    internal class StringPropertyValidationSettingsMapper : PropertyValidationSettingsMapper
    {
        public override bool CanMap(ContentTypeProperty property)
            => property.Type == PropertyDataType.String || property.Type == PropertyDataType.RichText;

        public override IEnumerable<IPropertyValidationSettings> MapToInternal(
            ContentTypeProperty property,
            PropertyValidationSettingsMappingContext context)
        {
            // Names are recorded before the value checks, so they are marked processed even when
            // the property sets none of them.
            context.ProcessedSettings.Add(nameof(ContentTypeProperty.MaxLength));
            context.ProcessedSettings.Add(nameof(ContentTypeProperty.MinLength));
            context.ProcessedSettings.Add(nameof(ContentTypeProperty.Pattern));

            // One length setting covers both bounds. A property with only MaxLength 50 yields
            // Maximum 50 and Minimum null.
            if (property.MaxLength.HasValue || property.MinLength.HasValue)
            {
                yield return new LengthValidationSettings
                {
                    Maximum = property.MaxLength,
                    Minimum = property.MinLength
                };
            }

            // An empty pattern is skipped. ECMAScript options give the regex ECMAScript behaviour
            // on the server, with \d matching only ASCII digits.
            if (!string.IsNullOrEmpty(property.Pattern))
            {
                yield return new RegularExpressionValidationSettings
                {
                    Pattern = property.Pattern,
                    Options = RegexOptions.ECMAScript
                };
            }
        }

        protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
        {
            if (validationSetting is LengthValidationSettings lengthValidationSettings)
            {
                property.MinLength = lengthValidationSettings.Minimum;
                property.MaxLength = lengthValidationSettings.Maximum;
                return;
            }

            if (validationSetting is RegularExpressionValidationSettings regexValidationSettings)
            {
                property.Pattern = regexValidationSettings.Pattern;
            }
        }

        protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
        {
            // MinLength and MaxLength attributes each set one bound, so a model carrying both is
            // merged across two calls. A parameterless MaxLengthAttribute has Length -1, which is
            // copied as is.
            if (serverModelAttribute is MinLengthAttribute minLengthAttribute)
            {
                property.MinLength = minLengthAttribute.Length;
                return;
            }

            if (serverModelAttribute is MaxLengthAttribute maxLengthAttribute)
            {
                property.MaxLength = maxLengthAttribute.Length;
                return;
            }

            // StringLengthAttribute sets both bounds. Its MinimumLength defaults to 0, so
            // [StringLength(50)] gives MinLength 0 and MaxLength 50.
            if (serverModelAttribute is StringLengthAttribute stringLengthAttribute)
            {
                property.MinLength = stringLengthAttribute.MinimumLength;
                property.MaxLength = stringLengthAttribute.MaximumLength;
                return;
            }

            // Only the pattern is taken from the attribute. No regex options are carried back.
            if (serverModelAttribute is RegularExpressionAttribute regAttribute)
            {
                property.Pattern = regAttribute.Pattern;
            }
        }
    }
}
