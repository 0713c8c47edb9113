/*
 * Stand-in for the CMS framework: a kind of property a content type can have, named by its
 * format name, with the PropertyData class that holds its values and the data type it stores.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class PropertyDefinitionType
{
    public PropertyDefinitionType(string name, PropertyDataType dataType, Type definitionType)
    {
        Name = name;
        DataType = dataType;
        DefinitionType = definitionType;
    }

    public string Name { get; }

    public string? DisplayName { get; init; }

    /// <summary>Hidden types are no longer offered (they count as deleted).</summary>
    public bool Hidden { get; }

    public DateTime? Created { get; init; }

    public string? CreatedBy { get; init; }

    public DateTime? Saved { get; init; }

    public string? SavedBy { get; init; }

    public PropertyDataType DataType { get; }

    public Type DefinitionType { get; }
}
