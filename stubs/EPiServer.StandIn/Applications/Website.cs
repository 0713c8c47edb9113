/*
 * Stand-in for the CMS framework: a website application - hosts, entry point and asset folder,
 * and the URL formats used for previews.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public class Website : RoutableApplication
{
    public Website(string name, ContentReference entryPoint)
        : base(name, entryPoint)
    {
    }

    public bool UsePreviewTokens { get; set; }

    public IDictionary<UrlFormatKey, UrlFormat> PreviewUrlFormats { get; private set; } = new Dictionary<UrlFormatKey, UrlFormat>();

    public override Application CreateWritableClone()
    {
        var clone = (Website)base.CreateWritableClone();
        clone.PreviewUrlFormats = new Dictionary<UrlFormatKey, UrlFormat>(PreviewUrlFormats);
        return clone;
    }
}
