/*
 * Stand-in for the CMS framework: lists and deletes content versions.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public interface IContentVersionRepository
{
    /// <summary>Skips <paramref name="startIndex"/> matches, takes <paramref name="maxRows"/>, and counts all matches.</summary>
    IEnumerable<ContentVersionInfo> List(VersionFilter filter, int startIndex, int maxRows, out int totalCount);

    void Delete(ContentReference contentLink);
}
