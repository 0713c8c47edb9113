/*
 * Stand-in for the CMS framework: the permanent link of one content item.
 */
using EPiServer.Core;

namespace EPiServer.Web;

public class PermanentLinkMap
{
    public PermanentLinkMap(Guid guid, ContentReference contentReference)
    {
        Guid = guid;
        ContentReference = contentReference;
    }

    public Guid Guid { get; }

    /// <summary>The item, without a version.</summary>
    public ContentReference ContentReference { get; }
}
