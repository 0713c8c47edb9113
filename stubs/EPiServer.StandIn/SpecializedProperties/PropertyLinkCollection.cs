/*
 * Stand-in for the CMS framework: a property holding a list of links; an empty list counts as null.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyLinkCollection : PropertyData
{
    public LinkItemCollection? Links
    {
        get => (LinkItemCollection?)Value;
        set => Value = value;
    }

    public override bool IsNull => Links is null || !Links.Any();

    public override Type PropertyValueType => typeof(LinkItemCollection);
}
