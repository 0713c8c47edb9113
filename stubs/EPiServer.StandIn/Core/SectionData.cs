/*
 * Stand-in for the CMS framework: a section, a block that holds a composition of its own.
 */
namespace EPiServer.Core;

public class SectionData : BlockData
{
}
