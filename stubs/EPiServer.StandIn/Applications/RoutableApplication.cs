/*
 * Stand-in for the CMS framework: what Website and InProcessWebsite share - hosts, entry point,
 * default flag and asset folder. The two stay siblings, since callers tell them apart by type.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public abstract class RoutableApplication : Application, IRoutableApplication, IResourceableApplication
{
    protected RoutableApplication(string name, ContentReference entryPoint)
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
        var clone = (RoutableApplication)base.CreateWritableClone();
        clone.Hosts = Hosts.ToList();
        return clone;
    }
}
