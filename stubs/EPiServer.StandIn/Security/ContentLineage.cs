/*
 * Stand-in for the CMS framework: walks from a content item up through its parents, for the stores
 * whose settings are inherited down the content tree (access rights, approval definitions).
 */
using EPiServer.Core;

namespace EPiServer.Security;

internal static class ContentLineage
{
    /// <summary>
    /// The item's own reference (without version) first, then each parent up to the root; empty
    /// when the item does not exist.
    /// </summary>
    public static List<ContentReference> ItemAndAncestors(IContentRepository contentRepository, ContentReference? contentLink)
    {
        var result = new List<ContentReference>();
        var seen = new HashSet<int>();
        var link = contentLink;
        while (!ContentReference.IsNullOrEmpty(link) && seen.Add(link!.ID))
        {
            if (!contentRepository.TryGet(link.ToReferenceWithoutVersion(), new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out IContent? content) || content is null)
                break;

            result.Add(content.ContentLink.ToReferenceWithoutVersion());
            link = content.ParentLink;
        }

        return result;
    }
}
