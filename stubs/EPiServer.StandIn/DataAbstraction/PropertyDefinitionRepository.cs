/*
 * Stand-in for the CMS framework: reads property definitions from the content type store.
 */
namespace EPiServer.DataAbstraction;

public sealed class PropertyDefinitionRepository : IPropertyDefinitionRepository
{
    private readonly ContentTypeRepository _contentTypes;

    public PropertyDefinitionRepository(ContentTypeRepository contentTypes)
    {
        _contentTypes = contentTypes;
    }

    public PropertyDefinition? Load(int id) => _contentTypes.LoadPropertyDefinition(id);
}
