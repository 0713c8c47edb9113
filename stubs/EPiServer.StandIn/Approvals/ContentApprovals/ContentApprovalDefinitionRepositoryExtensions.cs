/*
 * Stand-in for the CMS framework: resolves the approval definition of a content item by its
 * content reference.
 */
using EPiServer.Approvals.ContentApprovals.Internal;
using EPiServer.Core;

namespace EPiServer.Approvals.ContentApprovals;

public static class ContentApprovalDefinitionRepositoryExtensions
{
    public static Task<ApprovalDefinitionResolveResult?> ResolveAsync(this IApprovalDefinitionRepository repository, ContentReference contentLink) =>
        repository.ResolveAsync(ContentApprovalReferenceHelper.GetUri(contentLink, true));
}
