/*
 * Stand-in for the CMS framework: a long text property.
 */
namespace EPiServer.Core;

public class PropertyLongString : PropertyData
{
    public string? LongString
    {
        get => (string?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(string);
}
