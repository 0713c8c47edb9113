/*
 * Stand-in for the CMS framework: decides which element attributes hold link addresses.
 */
using EPiServer.HtmlParsing;

namespace EPiServer.Core.Html.StringParsing;

public interface ILinkAttributeMatch
{
    bool IsLinkAttribute(ElementFragment element, AttributeFragment attribute);
}
