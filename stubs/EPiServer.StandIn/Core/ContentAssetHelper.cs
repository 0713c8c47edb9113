/*
 * Stand-in for the CMS framework: finds and creates the asset folders of content items, and the
 * owners of assets.
 */
using EPiServer.Core.Internal;

namespace EPiServer.Core;

public class ContentAssetHelper
{
    private readonly ContentStore _store;

    internal ContentAssetHelper(ContentStore store)
    {
        _store = store;
    }

    /// <summary>The owner's asset folder, or null when it has none.</summary>
    public ContentAssetFolder? GetAssetFolder(ContentReference ownerLink) => _store.GetAssetFolder(ownerLink, false);

    /// <summary>The owner's asset folder, created when missing; null when the owner cannot have assets.</summary>
    public ContentAssetFolder GetOrCreateAssetFolder(ContentReference ownerLink) => _store.GetAssetFolder(ownerLink, true)!;

    /// <summary>The owner of the asset folder holding the item, or null when the item is no asset.</summary>
    public IContent? GetAssetOwner(ContentReference contentLink) => _store.GetAssetOwner(contentLink);
}
