/*
 * Holds the per-request command state for creating, patching and deleting approval definitions.
 * Each context adds the resource type, so not-found messages and the created location can name it.
 * The contexts also tighten validation: isInherited may never be sent as true, and a patch may not
 * change the resource type and must keep at least one step.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions;

internal class ApprovalDefinitionsCreateCommandContext : CreateCommandContext<ApprovalDefinition>
{
    public required ResourceType ResourceType { get; init; }

    /// <summary>
    /// The error is recorded and base validation still runs, so the base result decides the return
    /// value.
    /// </summary>
    protected override bool ValidateModel(ApprovalDefinition model)
    {
        // Reject attempts to set the read-only 'isInherited' field. It is always computed by the server.
        if (model.IsInherited)
            AddModelError("The 'isInherited' field is read-only and cannot be assigned.", nameof(ApprovalDefinition.IsInherited).ToJsonPropertyNameFirstCharLowerCase());
        return base.ValidateModel(model);
    }

    public void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }

    protected override IActionResult CreateDefaultResult()
    {
        // The Created result points at the Get action with ResourceType and Key as route values.
        // It includes the body only when a representation was asked for, and it echoes the
        // client's preference as applied.
        return new CreatedCommandResult(nameof(ApprovalDefinitionsController.Get),
            new { ResourceType, Key },
            this.ReturnRepresentation ? Result : null)
        { 
            PreferenceApplied = Prefer
        };
    }
}

internal class ApprovalDefinitionsPatchCommandContext : PatchCommandContext<ApprovalDefinition>
{
    public required ResourceType ResourceType { get; init; }

    public ApprovalDefinitionsPatchCommandContext()
    {
        // This compares the existing and patched models, so a patch that sends a different
        // resourceType than the stored one is rejected as read-only.
        ExtendedModelValidator = context =>
        {
            // Reject attempts to change the resource type field.
            if (context.Existing?.ResourceType != context.Patched?.ResourceType)
                context.AddReadOnlyError(nameof(ApprovalDefinition.ResourceType).ToJsonPropertyNameFirstCharLowerCase());
            // Reject attempts to set the read-only 'isInherited' field. It is always computed by the server.
            if (context.Patched?.IsInherited == true)
                AddModelError("The 'isInherited' field is read-only and cannot be assigned.", nameof(ApprovalDefinition.IsInherited).ToJsonPropertyNameFirstCharLowerCase());
        };
    }

    protected override bool ValidateModel(ApprovalDefinition model)
    {
        // A steps list that is null or empty fails at once, and base validation does not run.
        if (model.Steps is null || model.Steps.Count == 0)
        {
            AddModelError("The 'steps' field must have at least one entry.", nameof(ApprovalDefinition.Steps).ToJsonPropertyNameFirstCharLowerCase());
            return false;
        }

        return base.ValidateModel(model);
    }

    public override void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }
}

internal sealed class ApprovalDefinitionsDeleteCommandContext : DeleteCommandContext<ApprovalDefinition>
{
    public required ResourceType ResourceType { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find a resource of type '{ResourceType}' with key '{Key}'.");
    }
}
