/*
 * Context for moving a version to a new status, for example publishing. The caller assigns
 * Existing, then CheckPrecondition compares its stamp and records 412 on a mismatch. On success
 * the response is 204, or 200 with the version when a representation is wanted.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentUpdateStatusCommandContext : ContentVersionCommandContext
{
    public ContentVersion? Existing { get; set; }
    public required string Version { get; init; }
    public required VersionStatus Status { get; init; }
    /// <summary>
    /// Settable, unlike the other inputs, so later steps may assign it.
    /// </summary>
    public DateTimeOffset? DelayPublishUntil { get; set; }
    public bool ForcePublish { get; init; }
    public string? Comment { get; init; }
    public required Preconditions Preconditions { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find content with key '{Key}' and version '{Version}'.");
    }

    public bool CheckPrecondition()
    {
        if (Existing is null)
        {
            // Throws rather than recording a problem, because calling this early is a caller
            // error, not bad input.
            throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }

        if (!Preconditions.Matches(Existing.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", 412);
            return false;
        }

        return true;
    }

    protected override IActionResult CreateDefaultResult()
    {
        // A missing result also gives 204.
        if (Result is null || !ReturnRepresentation)
        {
            return new NoContentResult();
        }

        // Content-Location points to the GetVersion route for the result's key and version.
        return new SuccessCommandResult(Result)
        {
            ContentLocationActionName = "GetVersion",
            ContentLocationRouteValues = new RouteValueDictionary(new { Result.Key, Result.Version }),
            PreferenceApplied = Prefer
        };
    }
}
