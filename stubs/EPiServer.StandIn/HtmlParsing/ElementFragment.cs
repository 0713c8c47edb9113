/*
 * Stand-in for the CMS framework: an element tag (start, end or self-closing) of an HTML stream.
 * The tag is held as its literal pieces around the attributes, so it is written back verbatim
 * apart from attribute values that were changed.
 */
namespace EPiServer.HtmlParsing;

public class ElementFragment : HtmlFragment
{
    // Each part is either a literal string or an AttributeFragment, in source order.
    private readonly List<object> _parts;

    internal ElementFragment(string name, bool isEndTag, List<object> parts) : base(string.Empty)
    {
        Name = name;
        IsEndTag = isEndTag;
        _parts = parts;
    }

    public string Name { get; }

    public bool IsEndTag { get; }

    public IEnumerable<AttributeFragment> Attributes => _parts.OfType<AttributeFragment>();

    internal IReadOnlyList<object> Parts => _parts;

    public override void ToWriter(TextWriter writer)
    {
        foreach (var part in _parts)
        {
            if (part is AttributeFragment attribute)
            {
                attribute.ToWriter(writer);
            }
            else
            {
                writer.Write((string)part);
            }
        }
    }
}
