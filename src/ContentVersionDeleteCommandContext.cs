/*
 * Context for deleting one content version. The caller loads the version into Result before the
 * precondition check, which compares its last-modified stamp and records 412 on a mismatch.
 */
namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentVersionDeleteCommandContext : ContentVersionCommandContext
{
    public required string Version { get; init; }
    public required Preconditions Preconditions { get; init; }

    public bool CheckPrecondition()
    {
        // Here the loaded version lives in Result, not in a separate Existing property.
        if(Result is null)
        {
            throw new InvalidOperationException($"{nameof(Result)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }

        if (!Preconditions.Matches(Result.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", 412);
            return false;
        }

        return true;
    }

    public override void NotFound()
    {
        NotFound($"Unable to find content with key '{Key}' and version '{Version}'.");
    }
}
