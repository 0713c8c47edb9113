/*
 * Stand-in for the CMS framework: a property holding several selected values as one
 * comma-separated string ("a,b"); base of the drop-down and check-box list properties.
 */
namespace EPiServer.Core;

public class PropertyMultipleValue : PropertyData
{
    public string? String
    {
        get => (string?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(string);
}
