/*
 * Stand-in for the CMS framework: one piece of an HTML stream (text, comment or other markup), kept
 * verbatim and written back unchanged. Elements derive from it.
 */
namespace EPiServer.HtmlParsing;

public class HtmlFragment
{
    private readonly string _text;

    public HtmlFragment(string text) => _text = text;

    public virtual void ToWriter(TextWriter writer) => writer.Write(_text);

    public override string ToString()
    {
        using var writer = new StringWriter();
        ToWriter(writer);
        return writer.ToString();
    }
}
