/*
 * Holds a restore request, reports when a restore is blocked by a deleted container, and builds
 * the success response.
 */
using EPiServer.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for undeleting content item command.
/// </summary>
internal sealed class ContentUndeleteCommandContext : ContentCommandContext
{
    /// <summary>
    /// Adds a context error when the container content item has been deleted.
    /// </summary>
    public void ContainerDeleted()
    {
        // The 400 problem carries the InvalidOperation code and the item's key.
        Problem(
            "InvalidOperation",
            $"Unable to restore content item with key '{Key}' as the container has been deleted. Please undelete the container first.",
            StatusCodes.Status400BadRequest
            );
    }

    /// <inheritdoc />
    protected override IActionResult CreateDefaultResult()
    {
        // When no restored node exists or no representation was asked for, the response is 204 No
        // Content.
        if (Result is null || !ReturnRepresentation)
        {
            return new NoContentResult();
        }
        else
        {
            // When a representation was asked for, the node is returned with a content location
            // that points at the GetNode action for the same key.
            return new SuccessCommandResult(Result)
            {
                ContentLocationActionName = nameof(ContentController.GetNode),
                ContentLocationRouteValues = new RouteValueDictionary(new { Key = Result.Key }),
                PreferenceApplied = Prefer,
            };
        }
    }
}
