/*
 * Stand-in for the CMS framework: a short text property.
 */
namespace EPiServer.Core;

public class PropertyString : PropertyData
{
    public string? String
    {
        get => (string?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(string);
}
