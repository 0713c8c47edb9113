/*
 * Stand-in for the CMS framework: a date and time property; the API stores UTC values.
 */
namespace EPiServer.Core;

public class PropertyDate : PropertyData
{
    public DateTime? Date
    {
        get => (DateTime?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(DateTime);
}
