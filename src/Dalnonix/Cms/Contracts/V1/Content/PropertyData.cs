/*
 * The value of one content property. Read from JSON it is a JsonElement until the property mapper
 * turns it into a typed value.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class PropertyData
{
    public object? Value { get; set; }
}
