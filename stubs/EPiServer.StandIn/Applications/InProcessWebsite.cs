/*
 * Stand-in for the CMS framework: a website application served by the CMS process itself - hosts,
 * entry point and asset folder, without preview URL formats.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public class InProcessWebsite : RoutableApplication
{
    public InProcessWebsite(string name, ContentReference entryPoint)
        : base(name, entryPoint)
    {
    }
}
