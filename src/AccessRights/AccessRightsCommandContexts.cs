/*
 * Command contexts for creating, patching and deleting access rights, each carrying ResourceType
 * next to Key so not-found messages name both. Create and patch reject any attempt to set
 * isInherited, and patch also rejects a changed resourceType. The create context builds a Created
 * result that points at the controller's Get action.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.AccessRights;

internal class AccessRightsCreateCommandContext : CreateCommandContext<Dalnonix.Cms.Contracts.V1.Content.AccessRights>
{
    public required ResourceType ResourceType { get; init; }

    /// <summary>
    /// A true isInherited adds a model error, then base validation still runs and its result is
    /// returned.
    /// </summary>
    protected override bool ValidateModel(Dalnonix.Cms.Contracts.V1.Content.AccessRights model)
    {
        if (model.IsInherited)
        {
            AddModelError("The 'isInherited' field is read-only and cannot be assigned.", "isInherited");
        }

        return base.ValidateModel(model);
    }

    public void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }

    protected override Microsoft.AspNetCore.Mvc.IActionResult CreateDefaultResult()
    {
        // ResourceType and Key are the route values for the Get action; the body is attached only
        // when ReturnRepresentation is set.
        return new CreatedCommandResult(nameof(AccessRightsController.Get), new { ResourceType, Key }, ReturnRepresentation ? Result : null)
        {
            PreferenceApplied = Prefer
        };
    }
}

internal class AccessRightsPatchCommandContext : PatchCommandContext<Dalnonix.Cms.Contracts.V1.Content.AccessRights>
{
    public AccessRightsPatchCommandContext()
    {
        // Compares Existing with Patched. Any difference in ResourceType is a read-only error,
        // including when only one side is null. A Patched IsInherited of true adds a model error.
        ExtendedModelValidator = (context) =>
        {
            var resourceTypeExistingValue = context.Existing?.ResourceType;
            var resourceTypePatchValue = context.Patched?.ResourceType;

            if (resourceTypeExistingValue != resourceTypePatchValue)
            {
                context.AddReadOnlyError("resourceType");
            }

            if (context.Patched?.IsInherited ?? false)
            {
                AddModelError("The 'isInherited' field is read-only and cannot be assigned.", "isInherited");
            }
        };
    }

    public required ResourceType ResourceType { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }
}

internal sealed class AccessRightsDeleteCommandContext : DeleteCommandContext<Dalnonix.Cms.Contracts.V1.Content.AccessRights>
{
    public required ResourceType ResourceType { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }
}
