/*
 * Stand-in for the CMS framework: the value of a link attribute inside an XHTML string. Url is the
 * decoded address; InternalFormat is the value as stored in the markup.
 */
namespace EPiServer.Core.Html.StringParsing;

public class UrlFragment : IStringFragment
{
    internal UrlFragment(string url, string internalFormat)
    {
        Url = url;
        InternalFormat = internalFormat;
    }

    public string Url { get; }

    public string InternalFormat { get; }
}
