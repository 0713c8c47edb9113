/*
 * Stand-in for the CMS framework: a list-kind property, one whose definition holds many values of
 * an item property type (for example links or blocks). The value is a List<T> of the item
 * property's values; an empty list counts as null.
 */
using System.Collections;

namespace EPiServer.Core;

public abstract class PropertyCollection : PropertyData
{
    public IList ListValues => (IList?)Value ?? Array.Empty<object>();

    public override bool IsNull => Value is not IList { Count: > 0 };
}

public class PropertyCollection<T> : PropertyCollection
{
    public override Type PropertyValueType => typeof(IList<T>);
}
