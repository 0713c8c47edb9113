/*
 * Stand-in for the CMS framework: the folder that holds the assets of one content item (its owner).
 * Asset folders live under the content assets root.
 */
namespace EPiServer.Core;

public class ContentAssetFolder : ContentFolder, IContentAsset
{
    /// <summary>The owner's ContentGuid.</summary>
    public Guid ContentOwnerID { get; set; }
}
