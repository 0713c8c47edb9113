/*
 * Stand-in for the CMS framework: a property holding a single content area item.
 */
namespace EPiServer.Core;

public class PropertyContentAreaItem : PropertyData
{
    public ContentAreaItem? Item
    {
        get => (ContentAreaItem?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(ContentAreaItem);
}
