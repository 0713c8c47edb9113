/*
 * Carries the input for creating a changeset item, validates it, and reports an unknown changeset.
 * It builds the created response, which points at the GetItem action through the changeset key,
 * content key and version.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal sealed class ChangesetItemCreateCommandContext : CommandContext<ChangesetItem>
{
    public required ChangesetItem Input { get; init; }

    public bool ValidateModel() => ValidateModel(Input);

    public void ChangesetNotFound() =>
        NotFound($"Unable to find a changeset with the provided key '{Key}'.");

    protected override IActionResult CreateDefaultResult() =>
        new CreatedCommandResult(
            actionName: "GetItem",
            routeValues: new
            {
                Key = Key,
                Content = Input.Content,
                Version = Input.Version
            },
            value: ReturnRepresentation ? Result : null)
        {
            // Echoes the client's preference back as applied.
            PreferenceApplied = Prefer
        };
}
