/*
 * Stand-in for the CMS framework: an application that may have an asset folder of its own.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IResourceableApplication
{
    /// <summary>
    /// The application's own asset folder; null or empty when it uses the shared assets.
    /// </summary>
    ContentReference? AssetsRoot { get; }
}
