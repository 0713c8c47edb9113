/*
 * Stand-in for the CMS framework: the ordered set of properties of a content item or block, looked
 * up by name ignoring case (the same comparer the public content type's property map uses).
 */
using System.Collections;

namespace EPiServer.Core;

public class PropertyDataCollection : IEnumerable<PropertyData>
{
    private readonly List<PropertyData> _properties = [];

    public PropertyDataCollection()
    {
    }

    public PropertyDataCollection(IEnumerable<PropertyData> properties)
    {
        foreach (var property in properties)
        {
            Add(property);
        }
    }

    /// <summary>The property with the name, or null.</summary>
    public PropertyData? this[string name] => Get(name);

    public PropertyData? Get(string name) =>
        _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Adds the property, replacing one with the same name.</summary>
    public void Add(PropertyData property)
    {
        var index = _properties.FindIndex(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
        {
            _properties[index] = property;
        }
        else
        {
            _properties.Add(property);
        }
    }

    /// <summary>A deep copy: every property is cloned.</summary>
    public PropertyDataCollection CreateWritableClone() => new(_properties.Select(p => p.CreateWritableClone()));

    public IEnumerator<PropertyData> GetEnumerator() => _properties.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
