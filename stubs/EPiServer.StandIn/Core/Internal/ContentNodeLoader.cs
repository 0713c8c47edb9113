/*
 * Stand-in for the CMS framework: loads content nodes from the content store.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Core.Internal;

internal sealed class ContentNodeLoader(ContentStore store) : IContentNodeLoader
{
    public Task<ContentNode?> GetAsync(Guid contentGuid, CancellationToken cancellationToken) =>
        Task.FromResult(store.GetNode(contentGuid));

    public Task<ContentNode?> GetAsync(ContentReference contentLink, CancellationToken cancellationToken) =>
        Task.FromResult(store.GetNode(contentLink));
}
