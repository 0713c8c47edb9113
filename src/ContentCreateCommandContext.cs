/*
 * Builds the created response for a content create command that may carry uploaded media.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for creating content.
/// </summary>
internal sealed class ContentCreateCommandContext
    : NewContentCommandContext<NewContentNode>,
    IMediaUploadCommandContext
{
    /// <inheritdoc />
    public Stream? MediaStream { get; init; }

    /// <inheritdoc />
    public string? MediaName { get; init; }

    /// <inheritdoc />
    public string? Version { get; set; }

    /// <inheritdoc />
    protected override IActionResult CreateDefaultResult()
    {
        // Takes the key from the created node when there is one, otherwise from the context's own
        // Key; with neither, no response can name the item.
        var createdKey = Result?.Key ?? Key;

        if (string.IsNullOrEmpty(createdKey))
        {
            throw new InvalidOperationException("Content creation failed due to unknown error");
        }

        // The node is sent as the body only when a representation was requested, and an explicitly
        // set Version wins over the node's initial version.
        return new CreatedContentCommandResult(ReturnRepresentation ? Result : null)
        {
            Key = createdKey,
            Version = Version ?? Result?.InitialVersion.Version,
            PreferenceApplied = Prefer,
        };
    }
}
