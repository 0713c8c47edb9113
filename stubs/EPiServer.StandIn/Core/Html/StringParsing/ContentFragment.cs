/*
 * Stand-in for the CMS framework: names used for content rendered inside markup; the display
 * option attribute name is the render-settings key of a content area item's display option.
 */
namespace EPiServer.Core.Html.StringParsing;

public static class ContentFragment
{
    public const string ContentDisplayOptionAttributeName = "data-displayoption";
}
