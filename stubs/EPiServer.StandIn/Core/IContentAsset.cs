/*
 * Stand-in for the CMS framework: content that belongs to another item (its owner).
 */
namespace EPiServer.Core;

public interface IContentAsset
{
    Guid ContentOwnerID { get; }
}
