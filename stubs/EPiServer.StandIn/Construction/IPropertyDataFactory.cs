/*
 * Stand-in for the CMS framework: creates property instances from property definitions.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Construction;

public interface IPropertyDataFactory
{
    /// <summary>The property a content item or block holds for the definition: for a list-kind definition a collection of the item type's values.</summary>
    PropertyData CreateProperty(PropertyDefinition definition);

    /// <summary>A fresh, empty property of the definition's own type (for one item of a list property).</summary>
    PropertyData CreateItemProperty(PropertyDefinition definition);
}
