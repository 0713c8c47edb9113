/*
 * Holds the locale and status filters for listing content, copying each input sequence into an
 * array so later changes to the caller's collection are not seen.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content;

internal record ListContentOptions(
    IEnumerable<string>? Locales = null,
    IEnumerable<VersionStatus>? Statuses = null
) : ListOptions()
{
    public static readonly ListContentOptions Default = new(null, null);

    private string[] _locales = Locales?.ToArray() ?? [];
    public new IEnumerable<string> Locales
    {
        get => _locales;
        // Null passed in an initializer or with-expression throws, while null from the constructor
        // becomes empty.
        init => _locales = value?.ToArray() ?? throw new ArgumentNullException(nameof(value));
    }

    private VersionStatus[] _statuses = Statuses?.ToArray() ?? [];
    public new IEnumerable<VersionStatus> Statuses
    {
        get => _statuses;
        init => _statuses = value?.ToArray() ?? throw new ArgumentNullException(nameof(value));
    }
}
