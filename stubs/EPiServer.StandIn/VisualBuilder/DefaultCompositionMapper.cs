/*
 * Stand-in for the CMS framework: keeps the composition tree of an experience or section in a
 * hidden property of the content, and hands out copies of it. A section's own node is stored
 * without its section data, which is the section itself.
 */
using EPiServer.Core;
using EPiServer.VisualBuilder.Compositions;

namespace EPiServer.VisualBuilder;

public sealed class DefaultCompositionMapper : ICompositionMapper
{
    /// <summary>
    /// Null when the experience has no composition yet.
    /// </summary>
    public CompositionNode? ToComposition(ExperienceData experience, bool includeUnpublished) =>
        Stored(experience) is { } root ? PropertyComposition.Copy(root) : null;

    /// <summary>
    /// The section's node and its children; a section without a stored composition gives a node
    /// without children.
    /// </summary>
    public CompositionNode? ToSectionComposition(SectionData section, bool includeUnpublished)
    {
        var node = Stored(section) is SectionNode stored
            ? (SectionNode)PropertyComposition.Copy(stored)
            : new SectionNode { Key = string.Empty, NodeType = "section" };
        node.SectionData = section;
        return node;
    }

    public void Populate(ExperienceData experience, Composition composition) =>
        Store(experience, PropertyComposition.Copy(composition));

    public void PopulateSection(SectionData section, SectionNode node)
    {
        var copy = (SectionNode)PropertyComposition.Copy(new SectionNode
        {
            Key = node.Key,
            Name = node.Name,
            NodeType = node.NodeType,
            LayoutType = node.LayoutType,
            DisplayTemplateKey = node.DisplayTemplateKey,
            DisplaySettings = node.DisplaySettings,
            Nodes = node.Nodes,
        });
        Store(section, copy);
    }

    private static CompositionNode? Stored(ContentData content) =>
        content.Property.Get(PropertyComposition.PropertyName)?.Value as CompositionNode;

    private static void Store(ContentData content, CompositionNode root)
    {
        if (content.Property.Get(PropertyComposition.PropertyName) is not { } property)
        {
            property = new PropertyComposition();
            content.Property.Add(property);
        }

        property.Value = root;
    }
}
