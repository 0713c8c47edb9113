/*
 * Stand-in for the CMS framework: the runtime models of code-defined content types.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public interface IContentTypeModelRepository
{
    /// <summary>The model of the class, or null (also for a null class).</summary>
    ContentTypeModel? GetContentTypeModel(Type? modelType);

    /// <summary>The model of a content type's property, or null when it has none.</summary>
    PropertyDefinitionModel? GetPropertyModel(int contentTypeId, PropertyDefinition propertyDefinition);
}
