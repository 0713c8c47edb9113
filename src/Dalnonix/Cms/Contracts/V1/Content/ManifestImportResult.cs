/*
 * The result of a manifest import: what each section did and the errors it met.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ManifestImportResult
{
    public List<ManifestImportMessage> Outcomes { get; } = [];

    public List<ManifestImportMessage> Errors { get; } = [];
}
