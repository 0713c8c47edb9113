/*
 * Stand-in for the CMS framework: which versions a version listing returns, and in what order.
 */
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class VersionFilter
{
    /// <summary>The item whose versions are listed; null lists the versions of all items.</summary>
    public ContentReference? ContentLink { get; set; }

    /// <summary>Null lists every language; the invariant culture stands for language-neutral content.</summary>
    public IEnumerable<CultureInfo>? Languages { get; set; }

    /// <summary>Null lists every status.</summary>
    public IEnumerable<VersionStatus>? Statuses { get; set; }

    public bool ExcludeDeleted { get; set; }

    public bool IncludeTotalCount { get; set; }

    public VersionSortColumn SortColumn { get; set; }

    public VersionSortDirection SortDirection { get; set; }
}
