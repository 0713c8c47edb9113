/*
 * Stand-in for the CMS framework: one piece of a parsed XHTML string.
 */
namespace EPiServer.Core.Html.StringParsing;

public interface IStringFragment
{
    /// <summary>The fragment's text as stored.</summary>
    string InternalFormat { get; }
}
