/*
 * Stand-in for the CMS framework: holds one settings object of a property settings container.
 */
namespace EPiServer.Core.PropertySettings;

public class PropertySettingsWrapper
{
    public object PropertySettings { get; set; }
}
