/*
 * A blueprint: prepared content of a content type that new content can start from.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Blueprint
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public string ContentType { get; set; }

    public BlueprintData Content { get; set; } = new();

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
