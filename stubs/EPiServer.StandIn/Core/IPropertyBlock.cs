/*
 * Stand-in for the CMS framework: a property that holds a nested block.
 */
using EPiServer.ContentBindings;
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

public interface IPropertyBlock
{
    BlockData? Block { get; }

    /// <summary>The held block's content type ID; 0 when no block is held.</summary>
    int ContentTypeID { get; }

    /// <summary>The block type the property's definition names.</summary>
    ContentTypeReference? ItemTypeReference { get; }

    ContentBinding? Binding { get; }

    /// <summary>The block's properties; empty when no block is held.</summary>
    PropertyDataCollection Property { get; }
}
