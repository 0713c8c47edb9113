/*
 * Contract that DefaultAccessRightsFacade implements. GetAsync returns the list or null, and
 * AcceptResource controls whether inherited lists are returned. Create, patch and delete report
 * their outcomes on their contexts.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.AccessRights;

internal interface IAccessRightsFacade
{
    Task<Dalnonix.Cms.Contracts.V1.Content.AccessRights?> GetAsync(ResourceType resourceType, string key, AcceptResource acceptResource = AcceptResource.None, CancellationToken cancellationToken = default);
    Task CreateAsync(AccessRightsCreateCommandContext context, CancellationToken cancellationToken = default);
    Task PatchAsync(AccessRightsPatchCommandContext context, CancellationToken cancellationToken = default);
    Task DeleteAsync(AccessRightsDeleteCommandContext context, CancellationToken cancellationToken = default);
}
