/*
 * A node of a visual composition ("experience", "section" or "component"): its layout, display
 * settings, component and child nodes.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class CompositionNode
{
    public string? Id { get; set; }

    public string? DisplayName { get; set; }

    public string NodeType { get; set; }

    public string? LayoutType { get; set; }

    public CompositionDisplaySettings? DisplaySettings { get; set; }

    public ContentComponent? Component { get; set; }

    public List<CompositionNode?>? Nodes { get; set; }
}
