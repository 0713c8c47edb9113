/*
 * Stand-in for the CMS framework: the model class of a content type as seen by the runtime, with
 * its properties.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public class ContentTypeModel
{
    public IEnumerable<PropertyDefinitionModel> PropertyDefinitionModels { get; } = [];
}
