/*
 * Stand-in for the CMS framework: deep-copies the mutable values property types hold (content
 * areas, links, lists, blocks, references) so a writable clone never shares them with the
 * original. Immutable values (strings, numbers, dates, GUIDs, URLs, XHTML strings) are shared.
 */
using System.Collections;
using EPiServer.SpecializedProperties;

namespace EPiServer.Core;

internal static class PropertyValueCloner
{
    public static object? Clone(object? value) => value switch
    {
        null => null,
        ContentReference reference => reference.CreateWritableClone(),
        ContentArea area => area.Copy(),
        ContentAreaItem item => item.Copy(),
        CategoryList categories => new CategoryList(categories),
        LinkItem link => link.Copy(),
        LinkItemCollection links => links.Copy(),
        BlockData block => CloneBlock(block),
        IList list when value.GetType().IsGenericType => CloneList(list),
        _ => value,
    };

    public static BlockData CloneBlock(BlockData block) => (BlockData)block.CreateWritableClone();

    private static IList CloneList(IList list)
    {
        var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(list.GetType().GetGenericArguments()[0]))!;
        foreach (var item in list)
        {
            copy.Add(Clone(item));
        }
        return copy;
    }
}
