/*
 * Stand-in for the CMS framework: the link attribute rule: href and src attributes (any element)
 * hold link addresses.
 */
using EPiServer.HtmlParsing;

namespace EPiServer.Core.Html.StringParsing;

public class LinkAttributeMatch : ILinkAttributeMatch
{
    internal static readonly LinkAttributeMatch Default = new();

    public bool IsLinkAttribute(ElementFragment element, AttributeFragment attribute) =>
        attribute.Name.Equals("href", StringComparison.OrdinalIgnoreCase) || attribute.Name.Equals("src", StringComparison.OrdinalIgnoreCase);
}
