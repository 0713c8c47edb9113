/*
 * Stand-in for the CMS framework: the ancestors of a content item, nearest parent first, up to the
 * root.
 */
using EPiServer.Core.Internal;

namespace EPiServer.Core;

public class AncestorReferencesLoader
{
    private readonly ContentStore _store;

    internal AncestorReferencesLoader(ContentStore store)
    {
        _store = store;
    }

    /// <summary>Only existing ancestors can be walked, so missing ones never appear.</summary>
    public IEnumerable<ContentReference> GetAncestors(ContentReference contentLink, AncestorLoaderRule rule) =>
        _store.GetAncestors(contentLink);
}
