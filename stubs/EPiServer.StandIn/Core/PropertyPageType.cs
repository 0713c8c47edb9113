/*
 * Stand-in for the CMS framework: a property holding the ID of a content type.
 */
namespace EPiServer.Core;

public class PropertyPageType : PropertyData
{
    public int? PageTypeID
    {
        get => (int?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(int);
}
