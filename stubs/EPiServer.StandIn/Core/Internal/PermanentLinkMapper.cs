/*
 * Stand-in for the CMS framework: permanent links of the items in the content store; every stored
 * item has one, keyed by its GUID.
 */
using EPiServer.Web;

namespace EPiServer.Core.Internal;

internal sealed class PermanentLinkMapper(ContentStore store) : IPermanentLinkMapper
{
    public PermanentLinkMap? Find(Guid contentGuid) => store.FindLink(contentGuid);

    public PermanentLinkMap? Find(ContentReference contentLink) => store.FindLink(contentLink);

    public IEnumerable<PermanentLinkMap> Find(IEnumerable<ContentReference> contentLinks) =>
        contentLinks.Select(store.FindLink).OfType<PermanentLinkMap>().DistinctBy(map => map.Guid).ToList();
}
