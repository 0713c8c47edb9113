/*
 * Stand-in for the CMS framework: a small HTML tokenizer. It splits markup into text, comment and
 * other markup fragments (kept verbatim) and element tags with parsed attributes; writing every
 * fragment back in order reproduces the input. Script and style contents are passed through as
 * text, and a '<' that starts no well-formed tag is treated as text.
 */
using System.Collections;
using System.Text;

namespace EPiServer.HtmlParsing;

public class HtmlStreamReader : IEnumerable<HtmlFragment>
{
    private readonly string _html;

    /// <summary>
    /// This stub takes the whole markup as one string, where the CMS parser reads from a
    /// TextReader; null is read as empty markup.
    /// </summary>
    public HtmlStreamReader(string html) => _html = html ?? string.Empty;

    public IEnumerator<HtmlFragment> GetEnumerator()
    {
        var html = _html;
        var textStart = 0;
        var pos = 0;
        while (pos < html.Length)
        {
            if (html[pos] != '<' || pos + 1 >= html.Length)
            {
                pos++;
                continue;
            }

            HtmlFragment? fragment = null;
            var end = pos;
            var next = html[pos + 1];
            if (string.CompareOrdinal(html, pos, "<!--", 0, 4) == 0)
            {
                end = IndexAfter(html, "-->", pos + 4);
                fragment = new HtmlFragment(html[pos..end]);
            }
            else if (next is '!' or '?')
            {
                end = IndexAfter(html, ">", pos + 2);
                fragment = new HtmlFragment(html[pos..end]);
            }
            else if (next == '/' && pos + 2 < html.Length && char.IsLetter(html[pos + 2]))
            {
                end = IndexAfter(html, ">", pos + 2);
                var name = ReadName(html, pos + 2);
                // In this stub an end tag is an ElementFragment with IsEndTag set, holding its
                // whole text as one literal part with no attributes, whereas the CMS parser yields
                // end tags as a fragment type of their own.
                fragment = new ElementFragment(name, true, [html[pos..end]]);
            }
            else if (char.IsLetter(next))
            {
                fragment = ReadStartTag(html, pos, out end);
            }

            if (fragment is null)
            {
                pos++;
                continue;
            }

            if (textStart < pos)
            {
                yield return new HtmlFragment(html[textStart..pos]);
            }
            yield return fragment;
            pos = textStart = end;

            // Raw text elements: their content is not markup.
            if (fragment is ElementFragment { IsEndTag: false } element
                && (element.Name.Equals("script", StringComparison.OrdinalIgnoreCase) || element.Name.Equals("style", StringComparison.OrdinalIgnoreCase))
                && !html[..end].EndsWith("/>", StringComparison.Ordinal))
            {
                var close = html.IndexOf("</" + element.Name, end, StringComparison.OrdinalIgnoreCase);
                pos = close < 0 ? html.Length : close;
            }
        }

        if (textStart < html.Length)
        {
            yield return new HtmlFragment(html[textStart..]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private static int IndexAfter(string html, string value, int start)
    {
        var index = html.IndexOf(value, start, StringComparison.Ordinal);
        return index < 0 ? html.Length : index + value.Length;
    }

    private static string ReadName(string html, int start)
    {
        var end = start;
        while (end < html.Length && (char.IsLetterOrDigit(html[end]) || html[end] is '-' or '_' or ':' or '.'))
        {
            end++;
        }
        return html[start..end];
    }

    /// <summary>Parses the start tag at <paramref name="start"/>; null when the tag is not closed.</summary>
    private static ElementFragment? ReadStartTag(string html, int start, out int end)
    {
        var name = ReadName(html, start + 1);
        var parts = new List<object>();
        var literal = new StringBuilder("<").Append(name);
        var i = start + 1 + name.Length;
        end = start;
        while (i < html.Length)
        {
            var c = html[i];
            if (c == '>')
            {
                literal.Append(c);
                parts.Add(literal.ToString());
                end = i + 1;
                return new ElementFragment(name, false, parts);
            }
            if (char.IsWhiteSpace(c) || c is '/' or '"' or '\'' or '=')
            {
                literal.Append(c);
                i++;
                continue;
            }

            // An attribute name, then optionally '=' and a value.
            var nameEnd = i;
            while (nameEnd < html.Length && !char.IsWhiteSpace(html[nameEnd]) && html[nameEnd] is not ('=' or '>' or '/' or '"' or '\''))
            {
                nameEnd++;
            }
            var attributeName = html[i..nameEnd];
            var j = nameEnd;
            while (j < html.Length && char.IsWhiteSpace(html[j]))
            {
                j++;
            }

            if (literal.Length > 0)
            {
                parts.Add(literal.ToString());
                literal.Clear();
            }

            if (j >= html.Length || html[j] != '=')
            {
                parts.Add(new AttributeFragment(attributeName, attributeName, null, null));
                i = nameEnd;
                continue;
            }

            j++;
            while (j < html.Length && char.IsWhiteSpace(html[j]))
            {
                j++;
            }
            if (j >= html.Length)
            {
                return null;
            }

            var nameText = html[i..j];
            if (html[j] is '"' or '\'')
            {
                var close = html.IndexOf(html[j], j + 1);
                if (close < 0)
                {
                    return null;
                }
                parts.Add(new AttributeFragment(attributeName, nameText, html[(j + 1)..close], html[j].ToString()));
                i = close + 1;
            }
            else
            {
                var valueEnd = j;
                while (valueEnd < html.Length && !char.IsWhiteSpace(html[valueEnd]) && html[valueEnd] != '>')
                {
                    valueEnd++;
                }
                parts.Add(new AttributeFragment(attributeName, nameText, html[j..valueEnd], string.Empty));
                i = valueEnd;
            }
        }

        return null;
    }
}
