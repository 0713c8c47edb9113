/*
 * A content item independent of locale and version: its place in the tree (container or owner),
 * its content type, timestamps and the locales it exists in. Merge-patch target.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentNode
{
    public string? Key { get; set; }

    public string ContentType { get; set; }

    public string? Container { get; set; }

    public string? Owner { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }

    public DateTimeOffset? Deleted { get; set; }

    public string? DeletedBy { get; set; }

    public List<string> Locales { get; set; } = [];

    public string PrimaryLocale { get; set; }
}
