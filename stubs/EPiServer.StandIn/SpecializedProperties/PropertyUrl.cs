/*
 * Stand-in for the CMS framework: a property holding a URL.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyUrl : PropertyData
{
    public EPiServer.Url? Url
    {
        get => (EPiServer.Url?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(EPiServer.Url);
}
