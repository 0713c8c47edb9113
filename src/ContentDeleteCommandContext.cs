/*
 * Holds a delete request, permanent or not, and checks its if-unmodified precondition against the
 * item being deleted.
 */
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for delete content command.
/// </summary>
internal sealed class ContentDeleteCommandContext : ContentCommandContext
{
    /// <summary>
    /// True if permanently delete otherwise; false.
    /// </summary>
    public bool Permanent { get; init; }

    /// <summary>
    /// Preconditions related to conditional operations.
    /// </summary>
    public required Preconditions Preconditions { get; init; }

    /// <summary>
    /// Validates the provided modification date matches a target entity to prevent out-of-band updates.
    /// </summary>
    /// <returns>True if modification date matches; otherwise, false.</returns>
    public bool CheckPrecondition()
    {
        // The precondition is read from Result, so the current item must be loaded into Result
        // before this check runs.
        if (Result == null)
        {
            throw new InvalidOperationException($"{nameof(Result)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }

        // When the last-modified time does not match, a 412 problem is recorded and false is
        // returned.
        if (!Preconditions.Matches(Result.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", StatusCodes.Status412PreconditionFailed);
            return false;
        }

        return true;
    }
}
