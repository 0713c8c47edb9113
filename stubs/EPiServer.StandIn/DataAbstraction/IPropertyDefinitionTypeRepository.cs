/*
 * Stand-in for the CMS framework: the property definition types content type properties can use.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public interface IPropertyDefinitionTypeRepository
{
    /// <summary>The type whose values are held by the PropertyData class, or null.</summary>
    PropertyDefinitionType? Load(Type definitionType);

    /// <summary>The first type storing the data type, or null.</summary>
    PropertyDefinitionType? Load(PropertyDataType dataType);

    IEnumerable<PropertyDefinitionType> List();
}
