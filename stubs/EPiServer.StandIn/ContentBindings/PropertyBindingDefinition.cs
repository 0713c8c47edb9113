/*
 * Stand-in for the CMS framework: binds a target property to a source property, optionally through
 * another binding definition (for block properties).
 */
namespace EPiServer.ContentBindings;

public class PropertyBindingDefinition
{
    public PropertyDefinitionReference SourcePropertyDefinition { get; set; }

    public PropertyDefinitionReference TargetPropertyDefinition { get; set; }

    public string? DefinitionKey { get; set; }
}
