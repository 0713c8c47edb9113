/*
 * Stand-in for the CMS framework: base of properties stored as JSON. A string value type is kept
 * as text; other value types are converted through the property value converters.
 */
namespace EPiServer.Core;

public abstract class PropertyJson : PropertyData
{
    public override Type PropertyValueType => typeof(string);
}
