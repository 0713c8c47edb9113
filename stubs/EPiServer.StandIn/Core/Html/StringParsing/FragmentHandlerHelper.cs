/*
 * Stand-in for the CMS framework: helpers for handling markup fragments.
 */
using System.Net;

namespace EPiServer.Core.Html.StringParsing;

public static class FragmentHandlerHelper
{
    /// <summary>Decodes HTML entities in an attribute value ("a&amp;b" gives "a&b").</summary>
    public static string HtmlDecodeAttributeValue(string value) => WebUtility.HtmlDecode(value);
}
