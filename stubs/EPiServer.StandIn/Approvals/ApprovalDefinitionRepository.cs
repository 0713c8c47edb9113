/*
 * Stand-in for the CMS framework: keeps approval definitions in memory, at most one per content
 * item. Resolving walks from the item up through its parents to the first definition. Saving stamps
 * the definition, assigns a new ID on create and refuses definitions that are not on a content item
 * or not well formed; deleting refuses definitions that approvals in review still follow.
 */
using EPiServer.Approvals.ContentApprovals;
using EPiServer.Approvals.ContentApprovals.Internal;
using EPiServer.Core;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Approvals;

public sealed class ApprovalDefinitionRepository : IApprovalDefinitionRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, ContentApprovalDefinition> _definitions = [];
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;
    private int _lastId;

    /// <summary>
    /// Content and approval stores are resolved on use, since they may depend on this one.
    /// </summary>
    public ApprovalDefinitionRepository(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public Task<ApprovalDefinitionResolveResult?> ResolveAsync(Uri reference)
    {
        var lineage = ContentLineage.ItemAndAncestors(
            _services.GetRequiredService<IContentRepository>(), ContentApprovalReferenceHelper.GetContentLink(reference));
        for (int i = 0; i < lineage.Count; i++)
        {
            if (FindByContent(lineage[i].ID) is { } definition)
                return Task.FromResult<ApprovalDefinitionResolveResult?>(new ApprovalDefinitionResolveResult(definition, i > 0));
        }

        return Task.FromResult<ApprovalDefinitionResolveResult?>(null);
    }

    public Task<IEnumerable<ApprovalDefinition>?> GetItemsAsync(IEnumerable<Uri> references)
    {
        var result = references
            .Select(ContentApprovalReferenceHelper.GetContentLink)
            .Where(link => link is not null)
            .Select(link => FindByContent(link!.ID))
            .OfType<ApprovalDefinition>()
            .ToList();
        return Task.FromResult<IEnumerable<ApprovalDefinition>?>(result);
    }

    public Task SaveAsync(ApprovalDefinition definition)
    {
        if (definition is not ContentApprovalDefinition contentDefinition
            || ContentReference.IsNullOrEmpty(contentDefinition.ContentLink)
            || ContentLineage.ItemAndAncestors(_services.GetRequiredService<IContentRepository>(), contentDefinition.ContentLink).Count == 0)
        {
            throw new ApprovalDefinitionOperationException("Approval definitions can only be stored on existing content items.");
        }

        if (definition.IsEnabled && definition.Steps.Count == 0)
            throw new ApprovalDefinitionFormatException("An enabled approval definition must have at least one step.");
        if (definition.Steps.FirstOrDefault(s => s.Reviewers.Count == 0) is { } emptyStep)
            throw new ApprovalDefinitionFormatException($"The approval step '{emptyStep.Name}' must have at least one reviewer.");

        var stored = (ContentApprovalDefinition)contentDefinition.Copy();
        stored.ContentLink = contentDefinition.ContentLink.ToReferenceWithoutVersion();
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            // A definition already on the item is replaced, whatever ID the new one carries.
            var existing = definition.ID != 0 && _definitions.TryGetValue(definition.ID, out var byId)
                ? byId
                : _definitions.Values.FirstOrDefault(d => d.ContentLink.ID == stored.ContentLink.ID);
            if (existing is not null)
                _definitions.Remove(existing.ID);

            stored.ID = definition.ID != 0 ? definition.ID : existing?.ID ?? ++_lastId;
            stored.Created = existing?.Created ?? now;
            stored.CreatedBy = existing is null ? user : existing.CreatedBy;
            stored.Saved = now;
            stored.SavedBy = user;
            _definitions[stored.ID] = stored;
        }

        definition.ID = stored.ID;
        definition.Created = stored.Created;
        definition.CreatedBy = stored.CreatedBy;
        definition.Saved = stored.Saved;
        definition.SavedBy = stored.SavedBy;
        return Task.CompletedTask;
    }

    public async Task DeleteAsync(IEnumerable<int> ids)
    {
        var idSet = ids.ToHashSet();
        if (_services.GetRequiredService<IApprovalRepository>() is ApprovalRepository approvals && await approvals.AnyInReviewAsync(idSet))
            throw new ApprovalInReviewException("The approval definition is used by approvals that are in review.");

        lock (_lock)
        {
            foreach (var id in idSet)
                _definitions.Remove(id);
        }
    }

    /// <summary>
    /// A copy of the definition with the given ID, null when there is none.
    /// </summary>
    internal ApprovalDefinition? Find(int id)
    {
        lock (_lock)
            return _definitions.TryGetValue(id, out var definition) ? definition.Copy() : null;
    }

    private ApprovalDefinition? FindByContent(int contentId)
    {
        lock (_lock)
            return _definitions.Values.FirstOrDefault(d => d.ContentLink.ID == contentId)?.Copy();
    }
}
