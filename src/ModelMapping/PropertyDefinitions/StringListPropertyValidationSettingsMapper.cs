/*
 * Maps length and pattern rules of string or rich-text array items to ItemLengthValidationSettings
 * and ItemRegularExpressionValidationSettings and back. It also reads ItemStringLengthAttribute
 * and ItemRegularExpressionAttribute from server-defined models. Inbound can yield zero, one or
 * two settings. Outbound, each call handles one setting or attribute and sets only the fields it
 * covers, so several calls together build the full item rules.
 */
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

internal class StringListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper
{
    public override bool CanMap(ArrayItem items)
        => items.Type == PropertyDataType.String || items.Type == PropertyDataType.RichText;

    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        ArrayItem items,
        PropertyValidationSettingsMappingContext context)
    {
        // All three item keys are recorded with the "Items." prefix before any check, so they
        // count as processed even when absent.
        context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ArrayItem.MaxLength)}");
        context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ArrayItem.MinLength)}");
        context.ProcessedSettings.Add($"{nameof(ContentTypeProperty.Items)}.{nameof(ArrayItem.Pattern)}");

        // Either bound alone is enough to yield one length setting, and the missing side stays
        // null.
        if (items.MaxLength.HasValue || items.MinLength.HasValue)
        {
            yield return new ItemLengthValidationSettings
            {
                Maximum = items.MaxLength,
                Minimum = items.MinLength
            };
        }

        // An empty pattern is treated the same as no pattern. The ECMAScript option makes .NET
        // evaluate the pattern with ECMAScript behaviour, for example \d matching only ASCII
        // digits.
        if (!string.IsNullOrEmpty(items.Pattern))
        {
            yield return new ItemRegularExpressionValidationSettings
            {
                Pattern = items.Pattern,
                Options = RegexOptions.ECMAScript
            };
        }
    }

    protected override void MapToPublic(ArrayItem items, IPropertyValidationSettings validationSetting)
    {
        // A length setting never carries a pattern, so the method returns here and leaves Pattern
        // untouched.
        if (validationSetting is ItemLengthValidationSettings lengthValidationSettings)
        {
            items.MinLength = lengthValidationSettings.Minimum;
            items.MaxLength = lengthValidationSettings.Maximum;
            return;
        }

        if (validationSetting is ItemRegularExpressionValidationSettings regexValidationSettings)
        {
            // Only the pattern text comes back. The regex options are not exposed publicly.
            items.Pattern = regexValidationSettings.Pattern;
        }
    }

    protected override void MapToPublic(ArrayItem items, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is ItemStringLengthAttribute stringLengthAttribute)
        {
            // The length attribute supplies both bounds at once and overwrites any earlier values.
            items.MinLength = stringLengthAttribute.MinimumLength;
            items.MaxLength = stringLengthAttribute.MaximumLength;
            return;
        }

        if (serverModelAttribute is ItemRegularExpressionAttribute regexAttribute)
        {
            items.Pattern = regexAttribute.Pattern;
        }
    }
}
