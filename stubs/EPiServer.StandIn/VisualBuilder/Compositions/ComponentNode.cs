/*
 * Stand-in for the CMS framework: a composition leaf holding a block, inline or shared.
 */
using EPiServer.Core;

namespace EPiServer.VisualBuilder.Compositions;

public class ComponentNode : CompositionNode
{
    public BlockData Component { get; set; }
}
