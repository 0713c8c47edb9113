/*
 * Stand-in for the CMS framework: a block, the model of reusable property groups. Inline blocks live
 * inside a property; shared blocks are content items of their own (a subclass that implements
 * IContent).
 */
namespace EPiServer.Core;

public class BlockData : ContentData
{
}
