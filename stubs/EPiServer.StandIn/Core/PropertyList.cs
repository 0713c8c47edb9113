/*
 * Stand-in for the CMS framework: JSON-stored list properties. The value of PropertyList<T> is a
 * List<T> and its value type IList<T>; an empty list counts as null.
 */
using System.Collections;

namespace EPiServer.Core;

public abstract class PropertyList : PropertyJson
{
    public override bool IsNull => Value is null || Value is IList { Count: 0 };
}

public class PropertyList<T> : PropertyList
{
    public override Type PropertyValueType => typeof(IList<T>);
}
