/*
 * Stand-in for the CMS framework: the parents items had before the content store moved them to the
 * wastebasket.
 */
namespace EPiServer.Core.Internal;

internal sealed class ParentRestoreRepository(ContentStore store) : IParentRestoreRepository
{
    public ContentReference GetParentLink(ContentReference contentLink) => store.GetRestoreParent(contentLink);
}
