/*
 * Stand-in for the CMS framework: an integer property.
 */
namespace EPiServer.Core;

public class PropertyNumber : PropertyData
{
    public int? Number
    {
        get => (int?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(int);
}
