/*
 * A group (tab) that content type properties are shown in.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class PropertyGroup : IResource
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public string Source { get; set; } = string.Empty;

    public int SortOrder { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
