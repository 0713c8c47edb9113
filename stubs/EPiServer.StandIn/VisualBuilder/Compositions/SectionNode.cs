/*
 * Stand-in for the CMS framework: a composition node holding a section and its child nodes.
 */
using EPiServer.Core;

namespace EPiServer.VisualBuilder.Compositions;

public class SectionNode : StructureNode
{
    public SectionData? SectionData { get; set; }
}
