/*
 * Stand-in for the CMS framework: one entry of a version listing.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class ContentVersionInfo
{
    public ContentVersionInfo(ContentReference contentLink)
    {
        ContentLink = contentLink;
    }

    /// <summary>The item and the version's WorkID.</summary>
    public ContentReference ContentLink { get; }
}
