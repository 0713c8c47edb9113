/*
 * Stand-in for the CMS framework: a true/false property.
 */
namespace EPiServer.Core;

public class PropertyBoolean : PropertyData
{
    public bool? Boolean
    {
        get => (bool?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(bool);
}
