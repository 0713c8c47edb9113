/*
 * Stand-in for the CMS framework: remembers the parent an item had before it was moved to the
 * wastebasket.
 */
namespace EPiServer.Core;

public interface IParentRestoreRepository
{
    /// <summary>The recorded parent, or the empty reference when nothing was recorded.</summary>
    ContentReference GetParentLink(ContentReference contentLink);
}
