/*
 * Stand-in for the CMS framework: a piece of an XHTML string that is plain markup or text.
 */
namespace EPiServer.Core.Html.StringParsing;

public class StaticFragment(string text) : IStringFragment
{
    public string InternalFormat { get; } = text;
}
