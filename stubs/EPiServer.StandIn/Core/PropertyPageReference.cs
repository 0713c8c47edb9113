/*
 * Stand-in for the CMS framework: a content reference property whose value is a page reference.
 */
namespace EPiServer.Core;

public class PropertyPageReference : PropertyContentReference
{
    public override Type PropertyValueType => typeof(PageReference);
}
