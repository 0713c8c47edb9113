/*
 * Stand-in for the CMS framework: a property definition by ID, continued through ItemProperty
 * into a property of the block type that property holds.
 */
namespace EPiServer.ContentBindings;

public class PropertyDefinitionReference
{
    public int PropertyDefinitionId { get; set; }

    public PropertyDefinitionReference? ItemProperty { get; set; }
}
