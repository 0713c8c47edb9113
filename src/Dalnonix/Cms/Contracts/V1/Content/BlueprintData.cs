/*
 * The content a blueprint holds: property values and an optional composition, copied from a
 * content version.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class BlueprintData
{
    public BlueprintData()
    {
    }

    public BlueprintData(ContentVersion source)
    {
        Properties = source.Properties;
        Composition = source.Composition;
    }

    public IDictionary<string, PropertyData> Properties { get; set; } = new Dictionary<string, PropertyData>();

    public CompositionNode? Composition { get; set; }
}
