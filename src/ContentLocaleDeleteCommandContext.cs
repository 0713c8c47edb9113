/*
 * Context for deleting one locale of a content item; it only names that locale in its not-found
 * message.
 */
namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentLocaleDeleteCommandContext : ContentVersionCommandContext
{
    public required string Locale { get; init; }

    public override void NotFound()
    {
        NotFound($"Unable to find content with key '{Key}' and locale '{Locale}'.");
    }
}
