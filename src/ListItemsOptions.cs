/*
 * Holds the content type filter for listing items: null from the constructor becomes an empty
 * sequence, null set in an initializer throws, and the sequence is kept without copying.
 */
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content;

internal record ListItemsOptions(IEnumerable<string>? ContentTypes = null) : ListOptions()
{
    public static readonly ListItemsOptions Default = new((IEnumerable<string>?)null);

    private readonly IEnumerable<string> _contentTypes = ContentTypes ?? Enumerable.Empty<string>();

    public new IEnumerable<string> ContentTypes
    {
        get => _contentTypes;
        init => _contentTypes = value ?? throw new ArgumentNullException(nameof(value));
    }
}
