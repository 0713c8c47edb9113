/*
 * Stand-in for the CMS framework: a property holding a content area; an area without items counts
 * as null.
 */
namespace EPiServer.Core;

public class PropertyContentArea : PropertyData
{
    public ContentArea? ContentArea
    {
        get => (ContentArea?)Value;
        set => Value = value;
    }

    public override bool IsNull => ContentArea is null || ContentArea.Items.Count == 0;

    public override Type PropertyValueType => typeof(ContentArea);
}
