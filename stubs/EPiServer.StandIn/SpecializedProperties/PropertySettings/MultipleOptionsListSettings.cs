/*
 * Stand-in for the CMS framework: property settings listing the options of a choice property
 * (display name to value text).
 */
namespace EPiServer.SpecializedProperties.PropertySettings;

public class MultipleOptionsListSettings
{
    public IDictionary<string, string> ListOptions { get; set; } = new Dictionary<string, string>();
}
