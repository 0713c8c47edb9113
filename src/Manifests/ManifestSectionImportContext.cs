/*
 * Holds one section's import state: the input resources, the warning flag, a running import count
 * and the accumulated errors, which ToErrorMessages turns into import messages tagged with the
 * section.
 */
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal sealed class ManifestSectionImportContext<T> : OperationContext where T : class, IResource
{
    public required string Section { get; init; }
    public required List<T> Input { get; init; }
    public bool IgnoreDataLossWarnings { get; init; }
    public int ImportCount { get; set; }

    public void AddError(string detail, string? key = null) => AddError(new ErrorDetail { Detail = detail, Resource = key });

    public IEnumerable<ManifestImportMessage> ToErrorMessages() => Errors.Select(x => new ManifestImportMessage(Section, x.Detail, x.Resource));

    internal bool TryValidate(T resource)
    {
        // On failure each validation error is recorded with the resource's Key, so several failing
        // resources in one section stay distinguishable in the error list.
        if (ModelValidator.TryValidate(resource, out var errors))
            return true;

        foreach (var error in errors)
        {
            AddError(error.Detail, resource.Key);
        }

        return false;
    }
}
