/*
 * A locale content can be created in, with its routing segment and who may edit in it (null means
 * everyone).
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Locale : IResource
{
    public string Key { get; init; }

    public string? DisplayName { get; set; }

    public bool IsEnabled { get; set; }

    public int SortOrder { get; set; }

    public string? RouteSegment { get; set; }

    public IList<SecurityIdentity>? AccessRights { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
