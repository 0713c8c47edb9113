/*
 * Stand-in for the CMS framework: a URL template used to build preview links.
 */
namespace EPiServer.Applications;

public class UrlFormat
{
    public UrlFormat(string format)
    {
        Format = format;
    }

    public string Format { get; }
}
