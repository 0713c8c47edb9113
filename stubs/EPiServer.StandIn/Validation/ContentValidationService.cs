/*
 * Stand-in for the CMS framework: checks a content item's properties against its content type -
 * required properties must have a value, and values must keep to the property's stored length,
 * range and pattern rules (the item rules apply to each item of a list). Each finding is an error
 * on the property's name.
 */
using System.Collections;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Validation;

public sealed class ContentValidationService : IContentValidationService
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IPropertyValidationSettingsRepository _settingsRepository;

    public ContentValidationService(IContentTypeRepository contentTypeRepository, IPropertyValidationSettingsRepository settingsRepository)
    {
        _contentTypeRepository = contentTypeRepository;
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// The context argument is ignored in this stub, while the framework's service hands it to the
    /// save validators registered for the content, which are not run here; only the stored property
    /// rules are checked.
    /// </summary>
    public IEnumerable<ValidationError> Validate(IContent content, ContentSaveValidationContext context)
    {
        var errors = new List<ValidationError>();
        if (_contentTypeRepository.Load(content.ContentTypeID) is not { } contentType)
            return errors;

        foreach (var definition in contentType.PropertyDefinitions)
        {
            var property = content.Property.Get(definition.Name);
            var caption = string.IsNullOrEmpty(definition.EditCaption) ? definition.Name : definition.EditCaption;
            if (property is null || property.IsNull)
            {
                if (definition.Required)
                    errors.Add(Error(definition.Name, $"The {caption} field is required."));
                continue;
            }

            foreach (var settings in _settingsRepository.List(definition))
            {
                if (Check(settings, property.Value) is { } message)
                    errors.Add(Error(definition.Name, $"The {caption} field {message}."));
            }
        }

        return errors;
    }

    /// <summary>Why the value breaks the rule, or null when it keeps to it.</summary>
    private static string? Check(IPropertyValidationSettings settings, object? value)
    {
        var items = value is IEnumerable list and not string ? list.Cast<object?>().ToList() : null;
        return settings switch
        {
            ItemLengthValidationSettings s => items?.Select(i => CheckLength(s, (i as string)?.Length, "must have items of {0} {1} characters")).FirstOrDefault(m => m is not null),
            LengthValidationSettings s => items is null
                ? CheckLength(s, (value as string)?.Length, "must be {0} {1} characters long")
                : CheckLength(s, items.Count, "must have {0} {1} items"),
            RegularExpressionValidationSettings s => CheckPattern(s.Pattern, s.Options, value),
            ItemRegularExpressionValidationSettings s => items?.Select(i => CheckPattern(s.Pattern, s.Options, i)).FirstOrDefault(m => m is not null),
            RangeNumberValidationSettings s => CheckRange(s.Minimum, s.Maximum, value as int?),
            ItemRangeNumberValidationSettings s => items?.Select(i => CheckRange(s.Minimum, s.Maximum, i as int?)).FirstOrDefault(m => m is not null),
            RangeFloatNumberValidationSettings s => CheckRange(s.Minimum, s.Maximum, value as double?),
            ItemRangeFloatNumberValidationSettings s => items?.Select(i => CheckRange(s.Minimum, s.Maximum, i as double?)).FirstOrDefault(m => m is not null),
            RangeDateValidationSettings s => CheckRange(s.Minimum, s.Maximum, (value as DateTime?)?.ToUniversalTime()),
            ItemRangeDateValidationSettings s => items?.Select(i => CheckRange(s.Minimum, s.Maximum, (i as DateTime?)?.ToUniversalTime())).FirstOrDefault(m => m is not null),
            _ => null,
        };
    }

    private static string? CheckLength(LengthValidationSettings settings, int? length, string format) =>
        length < settings.Minimum ? string.Format(format, "at least", settings.Minimum)
        : length > settings.Maximum ? string.Format(format, "at most", settings.Maximum)
        : null;

    private static string? CheckPattern(string? pattern, RegexOptions options, object? value) =>
        pattern is { Length: > 0 } && value is string text && !Regex.IsMatch(text, pattern, options)
            ? $"must match the pattern '{pattern}'"
            : null;

    private static string? CheckRange<T>(T? minimum, T? maximum, T? value) where T : struct, IComparable<T> =>
        value is not { } v ? null
        : minimum is { } min && v.CompareTo(min) < 0 ? $"must be at least {min}"
        : maximum is { } max && v.CompareTo(max) > 0 ? $"must be at most {max}"
        : null;

    private static ValidationError Error(string propertyName, string message) => new()
    {
        ErrorMessage = message,
        PropertyName = propertyName,
    };
}
