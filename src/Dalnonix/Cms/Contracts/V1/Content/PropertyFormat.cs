/*
 * A property format: a named variant of a data type (and, for arrays, of the item type) that
 * content type properties can use.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public record PropertyFormat(string Key, PropertyDataType DataType, PropertyDataType ItemType)
{
    public string DisplayName { get; init; }

    public bool IsDeleted { get; init; }

    public DateTimeOffset Created { get; init; }

    public string CreatedBy { get; init; }

    public DateTimeOffset LastModified { get; init; }

    public string LastModifiedBy { get; init; }
}
