/*
 * Stand-in for the CMS framework: rich text held as XHTML. Fragments splits the markup into plain
 * pieces and the values of link attributes (URL fragments); concatenating every fragment's
 * InternalFormat gives the stored markup back.
 */
using System.Text;
using EPiServer.Core.Html.StringParsing;
using EPiServer.HtmlParsing;

namespace EPiServer.Core;

public class XhtmlString
{
    private readonly string _html;

    public XhtmlString(string html) => _html = html ?? string.Empty;

    public IEnumerable<IStringFragment> Fragments
    {
        get
        {
            // This stub parses the markup again on every read and returns a new list each time, so
            // editing the list never changes this string, unlike the framework's XhtmlString,
            // whose fragment collection is kept and editable.
            var fragments = new List<IStringFragment>();
            var text = new StringBuilder();
            foreach (var fragment in new HtmlStreamReader(_html))
            {
                if (fragment is not ElementFragment element)
                {
                    text.Append(fragment.ToString());
                    continue;
                }
                foreach (var part in element.Parts)
                {
                    if (part is not AttributeFragment attribute)
                    {
                        text.Append((string)part);
                    }
                    else if (attribute.UnquotedValue is { Length: > 0 } value && LinkAttributeMatch.Default.IsLinkAttribute(element, attribute))
                    {
                        text.Append(attribute.NameText).Append(attribute.QuoteText);
                        fragments.Add(new StaticFragment(text.ToString()));
                        text.Clear();
                        fragments.Add(new UrlFragment(FragmentHandlerHelper.HtmlDecodeAttributeValue(value), value));
                        text.Append(attribute.QuoteText);
                    }
                    else
                    {
                        using var writer = new StringWriter(text);
                        attribute.ToWriter(writer);
                    }
                }
            }
            if (text.Length > 0)
            {
                fragments.Add(new StaticFragment(text.ToString()));
            }
            return fragments;
        }
    }

    public override string ToString() => _html;
}
