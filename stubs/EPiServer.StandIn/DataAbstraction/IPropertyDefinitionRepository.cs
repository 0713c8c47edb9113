/*
 * Stand-in for the CMS framework: reads the property definitions of the stored content types.
 */
namespace EPiServer.DataAbstraction;

public interface IPropertyDefinitionRepository
{
    /// <summary>The definition with the ID, or null.</summary>
    PropertyDefinition? Load(int id);
}
