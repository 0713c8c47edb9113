/*
 * Approval definitions are addressed by resource type and key and read with optional
 * AcceptResource flags. They are changed through create, patch and delete contexts, and GetAsync
 * returns null when nothing is found.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions;

internal interface IApprovalDefinitionsFacade
{
    Task<Dalnonix.Cms.Contracts.V1.Content.ApprovalDefinition?> GetAsync(ResourceType resourceType, string key, AcceptResource acceptResource = AcceptResource.None, CancellationToken cancellationToken = default);
    Task CreateAsync(ApprovalDefinitionsCreateCommandContext context, CancellationToken cancellationToken = default);
    Task PatchAsync(ApprovalDefinitionsPatchCommandContext context, CancellationToken cancellationToken = default);
    Task DeleteAsync(ApprovalDefinitionsDeleteCommandContext context, CancellationToken cancellationToken = default);
}
