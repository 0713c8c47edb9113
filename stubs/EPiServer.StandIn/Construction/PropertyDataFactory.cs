/*
 * Stand-in for the CMS framework: builds empty properties from property definitions. A property
 * gets the definition's name, ID and language setting; a block property also its block type. A
 * list-kind definition gives a PropertyCollection<T> of the item type's value type.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Construction;

public class PropertyDataFactory : IPropertyDataFactory
{
    public PropertyData CreateProperty(PropertyDefinition definition)
    {
        var item = CreateItemProperty(definition);
        if (definition.Kind != PropertyDefinitionKind.List || item is PropertyCollection or PropertyList)
        {
            return item;
        }

        var collection = (PropertyData)Activator.CreateInstance(typeof(PropertyCollection<>).MakeGenericType(item.PropertyValueType))!;
        return Describe(collection, definition);
    }

    public PropertyData CreateItemProperty(PropertyDefinition definition)
    {
        var property = (PropertyData)Activator.CreateInstance(definition.Type.DefinitionType)!;
        if (property is PropertyBlock block)
        {
            block.ItemTypeReference = definition.ItemTypeReference;
        }
        return Describe(property, definition);
    }

    private static PropertyData Describe(PropertyData property, PropertyDefinition definition)
    {
        property.Name = definition.Name;
        property.PropertyDefinitionID = definition.ID;
        property.IsLanguageSpecific = definition.LanguageSpecific;
        property.IsModified = false;
        return property;
    }
}
