/*
 * Holds a copy request with its options and builds the created response for the new copy.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for content copy command.
/// </summary>
internal sealed class ContentCopyCommandContext
    : ContentCommandContext
{
    /// <summary>
    /// Options controlling the copy of content resource.
    /// </summary>
    public required CopyContentOptions Options { get; init; }

    /// <summary>
    /// The original HTTP header.
    /// </summary>
    public required AcceptResource AcceptResource { get; init; }

    /// <summary>
    /// Validates the context model.
    /// </summary>
    /// <returns>True if valid; otherwise, false.</returns>
    public bool ValidateModel()
    {
        // Only the copy options are checked; this context adds no rules of its own.
        return ValidateModel(Options);
    }

    /// <inheritdoc />
    protected override IActionResult CreateDefaultResult()
    {
        // The new copy's key is preferred, then the context's Key; with neither, this throws,
        // because a created response needs a key.
        var createdKey = Result?.Key ?? Key;

        if (string.IsNullOrEmpty(createdKey))
        {
            throw new InvalidOperationException("Content copy failed due to unknown error");
        }

        // Unlike creation, this response sets no version.
        return new CreatedContentCommandResult(ReturnRepresentation ? Result : null)
        {
            Key = createdKey,
            PreferenceApplied = Prefer,
        };
    }
}
