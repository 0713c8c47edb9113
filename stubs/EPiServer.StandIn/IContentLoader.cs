/*
 * Stand-in for the CMS framework: reads content items from the in-memory content store.
 */
using EPiServer.Core;

namespace EPiServer;

public interface IContentLoader
{
    /// <summary>The item's current version in its master language; throws when the item does not exist.</summary>
    T Get<T>(ContentReference contentLink) where T : IContentData;
}
