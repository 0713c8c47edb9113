/*
 * Stand-in for the CMS framework: one link: address, title, text, target and any other attributes.
 */
namespace EPiServer.SpecializedProperties;

public class LinkItem
{
    public string? Href { get; set; }

    public string? Title { get; set; }

    public string? Text { get; set; }

    public string? Target { get; set; }

    public IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    internal LinkItem Copy()
    {
        var copy = new LinkItem { Href = Href, Title = Title, Text = Text, Target = Target };
        foreach (var (key, value) in Attributes)
        {
            copy.Attributes[key] = value;
        }
        return copy;
    }
}
