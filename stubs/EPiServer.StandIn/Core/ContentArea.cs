/*
 * Stand-in for the CMS framework: an ordered list of content area items.
 */
namespace EPiServer.Core;

public class ContentArea
{
    public IList<ContentAreaItem> Items { get; } = new List<ContentAreaItem>();

    internal ContentArea Copy()
    {
        var copy = new ContentArea();
        foreach (var item in Items)
        {
            copy.Items.Add(item.Copy());
        }
        return copy;
    }
}
