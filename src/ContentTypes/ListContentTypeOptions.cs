/*
 * Carries the optional filters for listing content types, a sequence of sources and a container
 * type, on top of the shared list options, and guarantees that Sources is never null.
 */
namespace Dalnonix.Cms.Service.V1.Content.ContentTypes;

internal record ListContentTypeOptions(IEnumerable<string>? Sources = null, string? ForContainerType = null): Models.ListOptions
{
    private readonly IEnumerable<string> _sources = Sources ?? [];

    private readonly string? _forContainerType = ForContainerType;

    public static readonly ListContentTypeOptions Default = new();

    public string? ForContainerType
    {
        get => _forContainerType;
        init => _forContainerType = value;
    }

    public IEnumerable<string> Sources
    {
        get => _sources;
        init
        {
            // Null is rejected here as well as replaced by an empty sequence in the constructor,
            // so readers can enumerate Sources without a null check.
            ArgumentNullException.ThrowIfNull(value);
            _sources = value;
        }
    }
}
