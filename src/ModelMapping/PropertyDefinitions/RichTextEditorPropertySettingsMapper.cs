/*
 * Maps the rich-text editor "preset" between the public editorSettings dictionary and the CMS's
 * XhtmlStringEditorPropertySettings. It covers both RichText properties and arrays of RichText
 * items. Inbound, a matching preset key is parsed into the CMS predefined-setting enum and wrapped
 * into a settings wrapper added to context.Internal; an invalid value is reported as a model error
 * at the member's path instead. All other keys are ignored. Outbound, a non-default predefined
 * setting becomes a one-entry dictionary holding the lower-cased enum name.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Collections.Generic;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;

/// <summary>
/// Maps rich text editor property settings.
/// </summary>
internal class RichTextEditorPropertySettingsMapper : PropertySettingsMapper
{
    private const string RichTextEditorPreset = "preset";

    /// <inheritdoc />
    public override void MapToInternal(PropertySettingsMappingContext context)
    {
        // Without an internal collection there is nowhere to add a wrapper, so mapping is skipped
        // entirely and no preset errors are reported either.
        if (context.Internal is null)
        {
            return;
        }

        var property = context.Public;

        // A RichText property uses its own editorSettings, and items are considered only
        // otherwise, so the two are never both mapped. The member string becomes part of any error
        // path.
        if (property.Type == PropertyDataType.RichText)
        {
            MapEditorSettings(
                context,
                property.EditorSettings,
                "editorSettings");
            return;
        }

        if (property.Items?.Type is PropertyDataType.RichText)
        {
            MapEditorSettings(
                context,
                property.Items?.EditorSettings,
                "items.editorSettings");
        }
    }

    private void MapEditorSettings(
        PropertySettingsMappingContext context,
        IDictionary<string, object> editorSettings,
        string member)
    {
        if (editorSettings is null)
        {
            return;
        }

        foreach (var (setting, value) in editorSettings)
        {
            // Keys other than the preset are skipped and never marked as processed. The comparison
            // ignores case, so "Preset" also matches.
            if (!RichTextEditorPreset.Equals(setting, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The key is recorded in its original casing before parsing, so it counts as processed
            // even when its value is then rejected.
            context.ProcessedSettings.Add(setting);

            // The value is turned into text and parsed ignoring case, so any casing of an enum
            // member name is accepted. A numeric string passes only when it is the value of a
            // member, and a null value fails.
            if (!Enum.TryParse<EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPredefinedSetting>(
                    value?.ToString(),
                    ignoreCase: true,
                    out var preset) || !Enum.IsDefined(preset))
            {
                // A null value is shown as "null" in the message. For an item setting the error
                // path reads "{context.Path}.items.editorSettings.preset". Returning here stops
                // the scan at the first invalid preset.
                context.AddModelError(
                    $"The {RichTextEditorPreset} field does not support the value '{value ?? "null"}'.",
                    $"{context.Path}.{member}.{RichTextEditorPreset}");
                return;
            }

            // Each valid preset adds its own wrapper to the internal settings list.
            context.Internal.Add(CreateEditorSettingsWrapper(preset));
        }
    }

    /// <inheritdoc />
    public override void MapToPublic(
        ContentTypeProperty contentTypeProperty,
        EPiServer.Core.PropertySettings.PropertySettingsContainer container)
    {
        // Both property shapes share one lookup; which target receives the result is decided later
        // in MapToPublicRichTextSetting.
        if (contentTypeProperty.Type == PropertyDataType.RichText ||
            contentTypeProperty.Items?.Type == PropertyDataType.RichText)
        {
            var richTextSetting = container
                .GetSetting(typeof(EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPropertySettings))
                ?.PropertySettings as EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPropertySettings;

            if (richTextSetting is not null)
            {
                MapToPublicRichTextSetting(contentTypeProperty, richTextSetting);
            }
        }
    }

    private static void MapToPublicRichTextSetting(
        ContentTypeProperty contentTypeProperty,
        EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPropertySettings richTextSetting)
    {
        // A default predefined setting is treated as unset. Nothing is written and any existing
        // public editor settings stay as they are.
        if (richTextSetting.PredefinedSetting == default)
        {
            return;
        }

        // The enum name is lower-cased for the public form. Inbound parsing ignores case, so this
        // value maps back to the same preset.
        var editorSettings = new Dictionary<string, object>
        {
            [RichTextEditorPreset] = richTextSetting.PredefinedSetting.ToString().ToLowerInvariant()
        };

        // Same precedence as inbound: the property's own type wins over its item type.
        if (contentTypeProperty.Type == PropertyDataType.RichText)
        {
            contentTypeProperty.EditorSettings = editorSettings;
            return;
        }

        if (contentTypeProperty.Items?.Type == PropertyDataType.RichText)
        {
            contentTypeProperty.Items.EditorSettings = editorSettings;
        }
    }

    private static EPiServer.Core.PropertySettings.PropertySettingsWrapper CreateEditorSettingsWrapper(
        EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPredefinedSetting preset) =>
        new()
        {
            PropertySettings = new EPiServer.SpecializedProperties.PropertySettings.XhtmlStringEditorPropertySettings
            {
                PredefinedSetting = preset
            }
        };
}
