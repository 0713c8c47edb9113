/*
 * One content version in a changeset.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ChangesetItem
{
    public string Content { get; set; }

    public string Version { get; set; }

    public string? Locale { get; set; }

    public string? Category { get; set; }
}
