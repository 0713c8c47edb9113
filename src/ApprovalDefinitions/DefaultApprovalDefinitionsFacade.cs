/*
 * Serves approval definitions on content for the web API. It turns a public resource type and key
 * into a content reference with ApprovalDefinitionMapper, then reads, saves or deletes through
 * IApprovalDefinitionRepository. Every method maps the key first, and a key that cannot be mapped
 * ends as null or NotFound. The command methods record their outcome on the context they are given
 * rather than returning it: not-found, conflict, precondition and validation problems go there,
 * and the stored representation goes in Result. Repository exceptions are caught and turned into
 * problems on that same context.
 */
using EPiServer.Approvals;
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Contracts.V1.Content;
using ApprovalDefinition = Dalnonix.Cms.Contracts.V1.Content.ApprovalDefinition;

namespace Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions;

internal class DefaultApprovalDefinitionsFacade : IApprovalDefinitionsFacade
{
    private readonly IApprovalDefinitionRepository _approvalDefinitionRepository;
    private readonly ApprovalDefinitionMapper _mapper;

    public DefaultApprovalDefinitionsFacade(
    IApprovalDefinitionRepository approvalDefinitionRepository,
    ApprovalDefinitionMapper mapper)
    {
        _approvalDefinitionRepository = approvalDefinitionRepository;
        _mapper = mapper;
    }

    public async Task<ApprovalDefinition?> GetAsync(ResourceType resourceType, string key, AcceptResource acceptResource = AcceptResource.NoInheritance, CancellationToken cancellationToken = default)
    {
        // A null reference means the key cannot be resolved for this resource type, and the read
        // reports that as a missing resource rather than as an error.
        var contentLink = this._mapper.MapToInternal(key, resourceType);
        if (contentLink is null) return null;
        // With the inheritance flag, the repository resolves the definition that applies to the
        // content, and IsInherited tells whether it is stored on this content or not.
        if (acceptResource.HasFlag(AcceptResource.Inheritance))
        {
            var resolveResult = await _approvalDefinitionRepository.ResolveAsync(contentLink);
            if (resolveResult?.Definition is null) return null;
            // Only set the key (with in this case the key used in the request) if the definition is not inherited, otherwise it is set to null.
            var resultKey = resolveResult.IsInherited ? null : key;
            return this._mapper.MapToPublic(resultKey, resolveResult.Definition, resolveResult.IsInherited);
        }
        // Without the flag, only a definition stored directly on this content counts. The first
        // result of the single-item lookup is taken, and both a null and an empty result give
        // null.
        var definition = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
        if (definition is null) return null;
        return this._mapper.MapToPublic(key, definition, isInherited: false);
    }

    public async Task CreateAsync(ApprovalDefinitionsCreateCommandContext context, CancellationToken cancellationToken = default)
    {
        var contentLink = this._mapper.MapToInternal(context.Key, context.ResourceType);
        if (contentLink is null)
        {
            context.NotFound();
            return;
        }
        // The conflict check runs before the input is validated. A second create on the same
        // content is therefore reported as a conflict even when its body is also invalid.
        var existing = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
        if (existing is not null)
        {
            context.ConflictingResource($"There is already an approval definition assigned to resource of type '{context.ResourceType}' and key '{context.Key}'.");
            return;
        }
        if (!context.ValidateModel()) return;
        // The mapper may add problems to the context while it builds the internal definition, so
        // HasProblems is checked as well as a null result.
        var definition = this._mapper.MapToInternal(context, context.Input!, key: context.Key);
        if (definition is null || context.HasProblems) return;
        try
        {
            await _approvalDefinitionRepository.SaveAsync(definition);
        }
        catch (ApprovalDefinitionOperationException)
        {
            // When the repository rejects the content's location, the result is an
            // InvalidOperation problem. A format error instead passes the repository's message
            // through as InvalidModel.
            context.Problem("InvalidOperation", $"Approval definitions cannot be created on the content with key '{context.Key}'. The content is in a location that does not support approvals.");
            return;
        }
        catch (ApprovalDefinitionFormatException e)
        {
            context.Problem("InvalidModel", e.Message);
            return;
        }
        if (context.ReturnRepresentation)
        {
            // The definition is read back after saving, so the returned representation shows what
            // the repository stored rather than the input.
            var saved = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
            if (saved is not null)
                context.Result = this._mapper.MapToPublic(context.Key, saved, isInherited: false);
        }
    }

    public async Task PatchAsync(ApprovalDefinitionsPatchCommandContext context, CancellationToken cancellationToken = default)
    {
        var contentLink = this._mapper.MapToInternal(context.Key, context.ResourceType);
        if (contentLink is null)
        {
            context.NotFound();
            return;
        }
        var existingDefinition = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
        if (existingDefinition is not { } existing)
        {
            context.NotFound();
            return;
        }
        // Existing must be filled before CheckPrecondition and ApplyPatch, because both work from
        // it.
        context.Existing = this._mapper.MapToPublic(context.Key, existing, isInherited: false);
        if (!context.CheckPrecondition())
            return;
        context.ApplyPatch();
        if (!context.ValidateModel()) return;
        var definition = this._mapper.MapToInternal(context, context.Patched!, key: context.Key);
        if (definition is null || context.HasProblems) return;
        // Carry over the approval definition id from the existing item to avoid duplicating approval definitions on every patch.
        definition.ID = existing.ID;
        try
        {
            await _approvalDefinitionRepository.SaveAsync(definition);
        }
        catch (ApprovalDefinitionFormatException e)
        {
            // A format error from the repository becomes a problem that carries only its message,
            // with no problem type.
            context.Problem(null, e.Message);
            return;
        }
        if (context.ReturnRepresentation)
        {
            var saved = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
            if (saved is not null)
                context.Result = this._mapper.MapToPublic(context.Key, saved, isInherited: false);
        }
    }

    public async Task DeleteAsync(ApprovalDefinitionsDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        var contentLink = this._mapper.MapToInternal(context.Key, context.ResourceType);
        if (contentLink is null)
        {
            context.NotFound();
            return;
        }
        var definition = (await _approvalDefinitionRepository.GetItemsAsync(new[] { contentLink }))?.FirstOrDefault();
        if (definition is null)
        {
            context.NotFound();
            return;
        }
        // Result is set before the precondition check and the delete, so the response can carry
        // the definition that is being removed.
        context.Result = this._mapper.MapToPublic(context.Key, definition, isInherited: false);
        if (!context.CheckPrecondition())
            return;
        try
        {
            // Deletion goes by the stored definition's ID, not by the content reference.
            await _approvalDefinitionRepository.DeleteAsync(new[] { definition.ID });
        }
        catch (ApprovalInReviewException)
        {
            // Approvals that are still in review block deletion. This is reported as 409 Conflict,
            // and the definition stays in place.
            context.Problem(null, $"The approval definition defined on key '{context.Key}' cannot be deleted while approvals are in review.", StatusCodes.Status409Conflict);
            return;
        }
    }
}
