/*
 * Stand-in for the CMS framework: a website application served by the CMS process itself - hosts,
 * entry point and asset folder, without preview URL formats.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public class InProcessWebsite : Application, IRoutableApplication, IResourceableApplication
{
    public InProcessWebsite(string name, ContentReference entryPoint)
        : base(name)
    {
        EntryPoint = entryPoint;
    }

    public ContentReference EntryPoint { get; set; }

    public IList<ApplicationHost> Hosts { get; private set; } = new List<ApplicationHost>();

    IEnumerable<ApplicationHost> IRoutableApplication.Hosts => Hosts;

    public bool IsDefault { get; internal set; }

    public ContentReference? AssetsRoot { get; internal set; }

    public override Application CreateWritableClone()
    {
        var clone = (InProcessWebsite)base.CreateWritableClone();
        clone.Hosts = Hosts.ToList();
        return clone;
    }
}
