/*
 * Query context for listing versions, filterable by key, statuses and locales.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentVersionListQueryContext : ListQueryContext<ContentVersion>
{
    public List<VersionStatus> Statuses { get; init; } = [];
    public string? Key { get; init; }
    public string? Locale { get; init; }
    public List<string> Locales { get; init; } = [];

    /// <summary>
    /// Sets an empty page as the result rather than a not-found problem.
    /// </summary>
    public void Empty()
    {
        Result = PagedEnumerable.Empty<ContentVersion>();
    }

    /// <summary>
    /// The message names the locale only when one was given. Locales has no effect on it.
    /// </summary>
    public void NotFound()
    {
        if (Locale is not null)
        { 
            NotFound($"Unable to find content item with key '{Key}' and locale '{Locale}'.");
        }
        else
        {
            NotFound($"Unable to find content item with key '{Key}'.");
        }
    }
}
