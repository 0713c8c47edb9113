/*
 * Stand-in for the CMS framework: a property whose value is a single link item.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyLinkItem : PropertyData
{
    public override Type PropertyValueType => typeof(LinkItem);
}
