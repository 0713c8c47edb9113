/*
 * Shared key names for content properties and their values.
 */
namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal static class PropertyKeys
{
    public const string Properties = "properties";
    public const string Value = "value";
}
