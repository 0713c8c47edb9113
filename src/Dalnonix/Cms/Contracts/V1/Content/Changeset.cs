/*
 * A changeset: a named set of content versions that are worked on together.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Changeset
{
    public string? Key { get; set; }

    public string DisplayName { get; set; }

    public string Source { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }
}
