/*
 * Patches a content node in the order ContentPatchCommandContext lays down: the node is loaded and
 * mapped to its public form, the precondition is checked, the merge patch applied and the result
 * validated. ContentNodeMapper then sets the new parent from the owner or container, and when the
 * parent has changed the item is moved there; nothing else on a node is writable.
 */
using EPiServer.Core;
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;

namespace Dalnonix.Cms.Service.V1.Content;

internal partial class DefaultContentFacade
{
    /// <summary>
    /// Moves an item to the container or owner given by the patch; a missing or deleted node is not
    /// found.
    /// </summary>
    public async Task PatchNodeAsync(ContentPatchCommandContext context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        var node = await _contentNodeLoader.GetNodeAsync(context.Key, cancellationToken: cancellationToken);
        if (node is null)
        {
            context.NotFound();
            return;
        }

        // The precondition and the merge both work on the public node.
        context.Existing = _nodeMapper.MapToPublic(node);
        if (!context.CheckPrecondition())
        {
            return;
        }

        context.ApplyPatch();
        if (!context.ValidateModel())
        {
            return;
        }

        // The mapper writes the new parent into the loaded node, so the old one is kept to tell
        // whether the item has to move.
        var originalParent = node.ParentLink;
        if (!_nodeMapper.MapToInternal(MappingContext.Create(context, context.Patched, node)))
        {
            return;
        }

        if (node.ParentLink != originalParent)
        {
            try
            {
                _contentRepository.Move(node.ContentLink, node.ParentLink);
            }
            catch (AccessDeniedException e)
            {
                context.Problem(detail: AccessControlListMapper.MapAccessDeniedToPublic(_contentReferenceMapper.MapToPublic(e.ContentLink)?.Key!, e), status: StatusCodes.Status403Forbidden);
                return;
            }
            catch (EPiServerException e)
            {
                // The CMS refuses a move below the item itself, as it refuses such a copy.
                context.Problem("InvalidOperation", e.Message);
                return;
            }
        }

        // The node is read again so the result shows its new container or owner.
        if (context.ReturnRepresentation)
        {
            var saved = await _contentNodeLoader.GetNodeAsync(node.ContentLink, cancellationToken: cancellationToken);
            context.Result = saved is null ? null : _nodeMapper.MapToPublic(saved);
        }
    }
}
