/*
 * Stand-in for the CMS framework: the hidden property in which an experience or section keeps its
 * composition tree, so the tree is cloned and saved with the content, per language. It is
 * metadata and merged, so it is never published as a property or cleared by property mapping.
 * Copies of the tree share shared (content) blocks and copy inline ones.
 */
using EPiServer.Core;
using EPiServer.VisualBuilder.Compositions;

namespace EPiServer.VisualBuilder;

internal sealed class PropertyComposition : PropertyData
{
    public const string PropertyName = "__Composition";

    public PropertyComposition()
    {
        Name = PropertyName;
        IsMetaData = true;
        IsMerged = true;
        IsLanguageSpecific = true;
    }

    public override Type PropertyValueType => typeof(CompositionNode);

    protected override object? CloneValue(object? value) => value is CompositionNode node ? Copy(node) : value;

    /// <summary>
    /// A copy of the node and everything below it.
    /// </summary>
    public static CompositionNode Copy(CompositionNode node)
    {
        CompositionNode copy = node switch
        {
            Composition => new Composition(),
            SectionNode section => new SectionNode { SectionData = (SectionData?)CopyBlock(section.SectionData) },
            StructureNode => new StructureNode(),
            ComponentNode component => new ComponentNode { Component = CopyBlock(component.Component)! },
            _ => throw new InvalidOperationException($"Unknown composition node type '{node.GetType().FullName}'."),
        };

        copy.Key = node.Key;
        copy.Name = node.Name;
        copy.NodeType = node.NodeType;
        copy.LayoutType = node.LayoutType;
        copy.DisplayTemplateKey = node.DisplayTemplateKey;
        copy.DisplaySettings = node.DisplaySettings is null ? null : new Dictionary<string, string>(node.DisplaySettings, StringComparer.OrdinalIgnoreCase);
        if (node is StructureNode structure && copy is StructureNode structureCopy)
            structureCopy.Nodes = structure.Nodes.Select(Copy).ToList();
        return copy;
    }

    private static BlockData? CopyBlock(BlockData? block) =>
        block is null or IContent ? block : (BlockData)block.CreateWritableClone();
}
