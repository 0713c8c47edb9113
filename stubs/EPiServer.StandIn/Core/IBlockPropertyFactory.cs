/*
 * Stand-in for the CMS framework: creates new, unsaved block instances of a block content type.
 */
namespace EPiServer.Core;

public interface IBlockPropertyFactory
{
    /// <summary>A new block of the type, with one property per property definition of the type.</summary>
    BlockData Create(Guid contentTypeGuid);
}
