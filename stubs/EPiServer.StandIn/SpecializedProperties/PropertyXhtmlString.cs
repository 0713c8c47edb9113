/*
 * Stand-in for the CMS framework: a rich text property holding an XHTML string.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyXhtmlString : PropertyData
{
    public XhtmlString? XhtmlString
    {
        get => (XhtmlString?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(XhtmlString);
}
