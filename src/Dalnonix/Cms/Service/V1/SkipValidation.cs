/*
 * Which validation a write may skip. Bound from the skipValidation query value, comma-separated
 * or repeated: "*", "data" and "references" as the option parser reads them, or the member names.
 * An unknown value is a model error (400).
 */
using EPiServer.DataAccess;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dalnonix.Cms.Service.V1.Content;

namespace Dalnonix.Cms.Service.V1;

[Flags]
[ModelBinder(typeof(SkipValidationModelBinder))]
internal enum SkipValidation
{
    None = 0,
    /// <summary>
    /// Skips validation of the property data.
    /// </summary>
    Data = 1,
    /// <summary>
    /// Skips the check that referenced content exists.
    /// </summary>
    SkipReferenceExistenceValidation = 2,
    Both = Data | SkipReferenceExistenceValidation,
    /// <summary>
    /// Skips the composition validation of new content.
    /// </summary>
    Create = 4,
    /// <summary>
    /// Skips the key format rules of content sources.
    /// </summary>
    KeyFormat = 8,
    All = Both | Create | KeyFormat,
}

internal static class SkipValidationExtensions
{
    /// <summary>
    /// Data maps to SaveAction.SkipValidation and references to SaveAction.SuppressChangeState.
    /// </summary>
    public static SaveAction ToSaveAction(this SkipValidation skipValidation)
    {
        var option = SkipValidationOption.None;
        if (skipValidation.HasFlag(SkipValidation.Data))
        {
            option |= SkipValidationOption.Data;
        }
        if (skipValidation.HasFlag(SkipValidation.SkipReferenceExistenceValidation))
        {
            option |= SkipValidationOption.References;
        }
        return SkipValidationOptionParser.ToSaveAction(option);
    }
}

internal sealed class SkipValidationModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var values = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
        var flags = values.SelectMany(v => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        var result = SkipValidation.None;
        var valid = true;
        foreach (var flag in flags)
        {
            if (SkipValidationOptionParser.TryParse([flag], out var option, out _))
            {
                result |= option.HasFlag(SkipValidationOption.Data) ? SkipValidation.Data : SkipValidation.None;
                result |= option.HasFlag(SkipValidationOption.References) ? SkipValidation.SkipReferenceExistenceValidation : SkipValidation.None;
            }
            else if (Enum.TryParse<SkipValidation>(flag, true, out var value))
            {
                result |= value;
            }
            else
            {
                valid = false;
                bindingContext.ModelState.TryAddModelError(bindingContext.ModelName,
                    $"The value '{flag}' is not valid for skipValidation. Valid values are: {string.Join(", ", SkipValidationOptionParser.GetValues())}.");
            }
        }
        bindingContext.Result = valid ? ModelBindingResult.Success(result) : ModelBindingResult.Failed();
        return Task.CompletedTask;
    }
}
