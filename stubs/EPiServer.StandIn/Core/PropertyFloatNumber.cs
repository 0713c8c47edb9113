/*
 * Stand-in for the CMS framework: a floating-point number property.
 */
namespace EPiServer.Core;

public class PropertyFloatNumber : PropertyData
{
    public double? FloatNumber
    {
        get => (double?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(double);
}
