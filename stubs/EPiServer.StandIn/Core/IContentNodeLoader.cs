/*
 * Stand-in for the CMS framework: loads the language-independent node of a content item, deleted and
 * blueprint items included.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

public interface IContentNodeLoader
{
    Task<ContentNode?> GetAsync(Guid contentGuid, CancellationToken cancellationToken);

    Task<ContentNode?> GetAsync(ContentReference contentLink, CancellationToken cancellationToken);
}
