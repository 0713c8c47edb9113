/*
 * Stand-in for the CMS framework: keeps approvals in memory. A version that has been saved for
 * review gets its approval the first time it is asked for, following the approval definition that
 * applies to the item then and started by the user who saved the version.
 */
using EPiServer.Approvals.ContentApprovals;
using EPiServer.Core;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Approvals;

public sealed class ApprovalRepository : IApprovalRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, ContentApproval> _approvals = [];
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;
    private int _lastId;

    /// <summary>
    /// The content store is resolved on use, since it may depend on this one.
    /// </summary>
    public ApprovalRepository(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public async Task<ContentApproval?> GetAsync(ContentReference contentLink)
    {
        if (ContentReference.IsNullOrEmpty(contentLink)
            || !_services.GetRequiredService<IContentRepository>().TryGet(contentLink, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out IContent? content)
            || content is not IVersionable { Status: VersionStatus.AwaitingApproval })
        {
            return null;
        }

        var versionLink = content.ContentLink;
        if (FindInReview(versionLink) is { } existing)
            return existing;

        var resolved = await _services.GetRequiredService<IApprovalDefinitionRepository>().ResolveAsync(versionLink);
        lock (_lock)
        {
            if (FindInReview(versionLink) is { } created)
                return created;

            var approval = new ContentApproval
            {
                ID = ++_lastId,
                ContentLink = versionLink,
                DefinitionID = resolved?.Definition is { IsEnabled: true } definition ? definition.ID : 0,
                Status = ApprovalStatus.InReview,
                StartedBy = content is IChangeTrackable { ChangedBy: { Length: > 0 } changedBy } ? changedBy : _principalAccessor.CurrentName(),
                Started = DateTime.UtcNow,
            };
            _approvals[approval.ID] = approval;
            return approval;
        }
    }

    internal ContentApproval? Find(int id)
    {
        lock (_lock)
            return _approvals.TryGetValue(id, out var approval) ? approval : null;
    }

    internal bool AnyInReview(ISet<int> definitionIds)
    {
        lock (_lock)
            return _approvals.Values.Any(a => a.Status == ApprovalStatus.InReview && definitionIds.Contains(a.DefinitionID));
    }

    private ContentApproval? FindInReview(ContentReference versionLink)
    {
        lock (_lock)
        {
            return _approvals.Values.FirstOrDefault(a => a.Status == ApprovalStatus.InReview
                && a.ContentLink.ID == versionLink.ID && a.ContentLink.WorkID == versionLink.WorkID);
        }
    }
}
