/*
 * Stand-in for the CMS framework: the rich text editor presets; 0 means no preset.
 */
namespace EPiServer.SpecializedProperties.PropertySettings;

public enum XhtmlStringEditorPredefinedSetting
{
    None = 0,
    Simple = 1,
    Standard = 2,
    Full = 3,
}
