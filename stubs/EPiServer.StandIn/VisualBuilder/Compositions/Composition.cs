/*
 * Stand-in for the CMS framework: the root node of an experience's composition.
 */
namespace EPiServer.VisualBuilder.Compositions;

public class Composition : StructureNode
{
}
