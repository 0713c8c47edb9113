/*
 * Stand-in for the CMS framework: property settings of a rich text property's editor.
 */
namespace EPiServer.SpecializedProperties.PropertySettings;

public class XhtmlStringEditorPropertySettings
{
    public XhtmlStringEditorPredefinedSetting PredefinedSetting { get; set; }
}
