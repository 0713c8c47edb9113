/*
 * Context for creating a content version, optionally with an uploaded media stream. On success it
 * answers 201 with a route to the new version.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentVersionCreateCommandContext
    : NewContentVersionCommandContext<ContentVersion>, IMediaUploadCommandContext
{
    public Stream? MediaStream { get; init; }
    public string? MediaName { get; init; }

    public string? Version { get; set; }

    protected override IActionResult CreateDefaultResult()
    {
        // The created result wins over the path key and assigned Version. Without both, no
        // location can be built.
        string? key = Result?.Key ?? Key;
        string? version = Result?.Version ?? Version;
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(version))
        {
            throw new InvalidOperationException("Content version creation failed due to unknown error");
        }

        // The body is included only when the client asked for the representation.
        return new CreatedCommandResult("GetVersion", new
        {
            key,
            version
        }, ReturnRepresentation ? Result : null)
        {
            PreferenceApplied = Prefer,
        };
    }
}
