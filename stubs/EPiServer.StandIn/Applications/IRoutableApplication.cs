/*
 * Stand-in for the CMS framework: an application that routes requests on its hosts to content
 * below its entry point.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IRoutableApplication
{
    bool IsDefault { get; }

    IEnumerable<ApplicationHost> Hosts { get; }

    ContentReference EntryPoint { get; }
}
