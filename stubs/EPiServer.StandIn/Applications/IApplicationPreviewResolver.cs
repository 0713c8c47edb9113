/*
 * Stand-in for the CMS framework: builds preview links of a content version.
 */
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IApplicationPreviewResolver
{
    Task<IEnumerable<ApplicationPreview>> GetPreviewsAsync(ContentReference contentLink, ApplicationPreviewContext context, CancellationToken cancellationToken);
}
