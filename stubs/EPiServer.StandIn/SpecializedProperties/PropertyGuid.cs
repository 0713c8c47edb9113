/*
 * Stand-in for the CMS framework: a property holding a GUID.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyGuid : PropertyData
{
    public Guid? Guid
    {
        get => (Guid?)Value;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(Guid);
}
