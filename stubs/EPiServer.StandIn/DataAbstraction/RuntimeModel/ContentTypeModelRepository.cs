/*
 * Stand-in for the CMS framework: the runtime models of code-defined content types. The stand-in
 * host defines no content types in code, so there are none.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public sealed class ContentTypeModelRepository : IContentTypeModelRepository
{
    public ContentTypeModel? GetContentTypeModel(Type? modelType) => null;

    public PropertyDefinitionModel? GetPropertyModel(int contentTypeId, PropertyDefinition propertyDefinition) => null;
}
