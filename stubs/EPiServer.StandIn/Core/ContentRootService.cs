/*
 * Stand-in for the CMS framework: gives the system roots of the content tree by name.
 */
namespace EPiServer.Core;

public class ContentRootService
{
    private static readonly Dictionary<string, int> Roots = new(StringComparer.OrdinalIgnoreCase)
    {
        ["RootPage"] = ContentReference.RootPageID,
        ["WasteBasket"] = ContentReference.WasteBasketID,
        ["GlobalAssets"] = ContentReference.GlobalAssetsID,
        ["ContentAssets"] = ContentReference.ContentAssetsID,
        ["Blueprints"] = ContentReference.BlueprintsID,
    };

    /// <summary>The root with the name, or the empty reference.</summary>
    public ContentReference Get(string rootName) =>
        Roots.TryGetValue(rootName, out var id) ? new ContentReference(id) : ContentReference.EmptyReference;
}
