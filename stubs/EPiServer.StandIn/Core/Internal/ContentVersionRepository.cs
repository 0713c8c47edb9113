/*
 * Stand-in for the CMS framework: lists and deletes content versions in the content store.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Core.Internal;

internal sealed class ContentVersionRepository(ContentStore store) : IContentVersionRepository
{
    public IEnumerable<ContentVersionInfo> List(VersionFilter filter, int startIndex, int maxRows, out int totalCount) =>
        store.ListVersions(filter, startIndex, maxRows, out totalCount);

    public void Delete(ContentReference contentLink) => store.DeleteVersion(contentLink);
}
