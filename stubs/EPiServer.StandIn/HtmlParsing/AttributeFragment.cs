/*
 * Stand-in for the CMS framework: one attribute of an element start tag. The text up to the value
 * (name, '=' and spacing) and the quoting are kept, so an attribute whose value is not changed is
 * written back as it was read.
 */
namespace EPiServer.HtmlParsing;

public class AttributeFragment
{
    private readonly string _nameText;
    private readonly string? _quote;

    /// <param name="nameText">The name and, when a value follows, the '=' with its spacing, as written.</param>
    /// <param name="quote">The quote character as text, "" for an unquoted value, null for no value.</param>
    internal AttributeFragment(string name, string nameText, string? value, string? quote)
    {
        Name = name;
        _nameText = nameText;
        UnquotedValue = value;
        _quote = quote;
    }

    public string Name { get; }

    /// <summary>The value as written in the markup (still HTML-encoded), without quotes; null when the attribute has no value.</summary>
    public string? UnquotedValue { get; set; }

    internal string NameText => UnquotedValue is null || _quote is not null ? _nameText : _nameText + "=";

    /// <summary>The quote to write: the original one, or '"' where the value needs quoting and had none.</summary>
    internal string QuoteText =>
        UnquotedValue is null ? string.Empty
        : _quote is { Length: > 0 } ? _quote
        : _quote is not null && !UnquotedValue.Any(c => char.IsWhiteSpace(c) || c is '"' or '\'' or '>' or '=' or '<' or '`') ? string.Empty
        : "\"";

    public void ToWriter(TextWriter writer)
    {
        writer.Write(NameText);
        writer.Write(QuoteText);
        writer.Write(UnquotedValue);
        writer.Write(QuoteText);
    }
}
