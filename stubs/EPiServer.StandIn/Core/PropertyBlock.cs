/*
 * Stand-in for the CMS framework: a property whose value is a nested block, and its variant typed
 * by the block class. Clearing it clears the block's properties and binding; it counts as null
 * when no block is held, or every block property is null and the block has no binding.
 */
using EPiServer.ContentBindings;
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

public class PropertyBlock : PropertyData, IPropertyBlock
{
    public PropertyBlock()
    {
    }

    public PropertyBlock(BlockData block)
    {
        Value = block;
        IsModified = false;
    }

    public BlockData? Block => (BlockData?)Value;

    public int ContentTypeID => Block?.ContentTypeID ?? 0;

    public ContentTypeReference? ItemTypeReference { get; set; }

    public ContentBinding? Binding => Block?.Binding;

    public PropertyDataCollection Property => Block?.Property ?? new PropertyDataCollection();

    public override bool IsNull => Block is null || (Block.Binding is null && Block.Property.All(p => p.IsNull));

    public override void Clear()
    {
        if (Block is null)
        {
            return;
        }
        foreach (var property in Block.Property)
        {
            property.Clear();
        }
        Block.Binding = null;
        IsModified = true;
    }

    public override Type PropertyValueType => typeof(BlockData);
}

public class PropertyBlock<T> : PropertyBlock where T : BlockData
{
    public PropertyBlock(T block) : base(block)
    {
    }

    public override Type PropertyValueType => typeof(T);
}
