/*
 * Stand-in for the CMS framework: a composition node that groups child nodes.
 */
namespace EPiServer.VisualBuilder.Compositions;

public class StructureNode : CompositionNode
{
    public IList<CompositionNode> Nodes { get; set; } = new List<CompositionNode>();
}
