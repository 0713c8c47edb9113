/*
 * Stand-in for the CMS framework: keeps approvals in memory. A version that has been saved for
 * review gets its approval the first time it is asked for, following the approval definition that
 * applies to the item then and started by the user who saved the version.
 */
using EPiServer.Approvals.ContentApprovals;
using EPiServer.Core;
using EPiServer.DataAbstraction;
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

    /// <summary>
    /// True when a version in review follows one of the definitions; every version in review gets
    /// its approval first.
    /// </summary>
    internal async Task<bool> AnyInReviewAsync(ISet<int> definitionIds)
    {
        var inReview = _services.GetRequiredService<IContentVersionRepository>()
            .List(new VersionFilter { Statuses = [VersionStatus.AwaitingApproval] }, 0, int.MaxValue, out _)
            .Select(v => v.ContentLink)
            .ToList();
        foreach (var versionLink in inReview)
        {
            if (await GetAsync(versionLink) is { } approval && definitionIds.Contains(approval.DefinitionID))
                return true;
        }

        return false;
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
