/*
 * Context for approving or rejecting a version under review. The caller assigns Existing, then
 * CheckPrecondition guards against stale edits with 412. On success the response is 204, or the
 * version with a link to it when a representation is wanted.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentApprovalDecisionCommandContext : ContentVersionCommandContext
{
    public ContentVersion? Existing { get; set; }
    public required string Version { get; init; }
    public required ApprovalDecisionType Decision { get; init; }
    public string? Comment { get; init; }
    public bool Force { get; init; }
    public required Preconditions Preconditions { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find content with key '{Key}' and version '{Version}'.");
    }

    /// <summary>
    /// Compares the precondition with Existing's last-modified stamp. A mismatch records 412 and
    /// returns false.
    /// </summary>
    public bool CheckPrecondition()
    {
        if (Existing is null)
        {
            throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }

        if (!Preconditions.Matches(Existing.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", 412);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 204 whenever there is no result or the client wants a minimal response.
    /// </summary>
    protected override IActionResult CreateDefaultResult()
    {
        if (Result is null || !ReturnRepresentation)
        {
            return new NoContentResult();
        }

        // Content-Location is built from the result's own key and version, not from the request.
        return new SuccessCommandResult(Result)
        {
            ContentLocationActionName = "GetVersion",
            ContentLocationRouteValues = new RouteValueDictionary(new { Result.Key, Result.Version }),
            PreferenceApplied = Prefer
        };
    }
}
