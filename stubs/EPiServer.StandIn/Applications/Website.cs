/*
 * Stand-in for the CMS framework: a website application - hosts, entry point, asset folder and the
 * URL formats used for previews.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public class Website : Application, IRoutableApplication, IResourceableApplication
{
    public Website(string name, ContentReference entryPoint)
        : base(name)
    {
        EntryPoint = entryPoint;
    }

    public ContentReference EntryPoint { get; set; }

    public IList<ApplicationHost> Hosts { get; private set; } = new List<ApplicationHost>();

    IEnumerable<ApplicationHost> IRoutableApplication.Hosts => Hosts;

    public bool IsDefault { get; internal set; }

    public ContentReference? AssetsRoot { get; internal set; }

    public bool UsePreviewTokens { get; set; }

    public IDictionary<UrlFormatKey, UrlFormat> PreviewUrlFormats { get; private set; } = new Dictionary<UrlFormatKey, UrlFormat>();

    public override Application CreateWritableClone()
    {
        var clone = (Website)base.CreateWritableClone();
        clone.Hosts = Hosts.ToList();
        clone.PreviewUrlFormats = new Dictionary<UrlFormatKey, UrlFormat>(PreviewUrlFormats);
        return clone;
    }
}
