/*
 * Works out which publishing status changes a content item may make, and how a requested status
 * becomes an EPiServer save action. GetAllowedTransitionsAsync first resolves the approval
 * definition that applies to the content. It keeps that definition only when it is enabled, then
 * passes it with the current status to a fixed transition table. MapToSaveAction and
 * AllowedToBypassApproval stand apart from that path, and the second asks the access evaluator
 * whether the principal holds Administer access. Both the table and the mapping switch on the
 * lowercased enum name, so a status whose name matches no case yields an empty list or
 * SaveAction.None.
 */
using EPiServer.Approvals;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

using Dalnonix.Cms.Contracts.V1.Content;
using ContentReference = EPiServer.Core.ContentReference;
using PublicVersionStatus = Dalnonix.Cms.Contracts.V1.Content.VersionStatus;
using ApprovalDefinition = EPiServer.Approvals.ApprovalDefinition;
using AccessLevel = EPiServer.Security.AccessLevel;
using System.Security.Principal;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Framework-agnostic evaluation of <c>PUT /content/update-status</c> transitions.
/// </summary>
internal class UpdateStatusTransitionEvaluator
{
    private readonly IApprovalDefinitionRepository _approvalDefinitionRepository;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;

    public UpdateStatusTransitionEvaluator(IApprovalDefinitionRepository approvalDefinitionRepository, 
        IContentAccessEvaluator contentAccessEvaluator)
    {
        _approvalDefinitionRepository = approvalDefinitionRepository;
        _contentAccessEvaluator = contentAccessEvaluator;
    }

    public async Task<IReadOnlyList<AllowedStatusTransition>> GetAllowedTransitionsAsync(ContentReference contentLink, PublicVersionStatus currentStatus)
    {
        var resolved = await GetEnabledApprovalDefinitionAsync(contentLink);
        return GetTransitions(currentStatus, resolved);
    }

    private async Task<ApprovalDefinition?> GetEnabledApprovalDefinitionAsync(ContentReference contentLink)
    {
        // A missing resolution and a definition with IsEnabled false both end as null, so a
        // disabled approval sequence is treated exactly like content that has none.
        var resolveResult = await EPiServer.Approvals.ContentApprovals.ContentApprovalDefinitionRepositoryExtensions.ResolveAsync(_approvalDefinitionRepository, contentLink);
        return resolveResult?.Definition is { IsEnabled: true} ? resolveResult.Definition : null;
    }

    public bool AllowedToBypassApproval(IContent content, IPrincipal principal)
    {
        // Bypassing approval needs Administer access on the content; Read or Edit access alone
        // returns false.
        return _contentAccessEvaluator.HasAccess(content, principal, AccessLevel.Administer);
    }
    
    /// <summary>
    /// Draft checks the item out and skips validation and setting the common draft. A status whose
    /// lowercased name is "inreview" maps to RequestApproval, and any unrecognised name maps to
    /// None, so callers must treat None as no action.
    /// </summary>
    public SaveAction MapToSaveAction(PublicVersionStatus targetStatus)
    {
        return targetStatus.ToString().ToLowerInvariant() switch
        {
            "draft" => SaveAction.CheckOut | SaveAction.SkipValidation | SaveAction.SkipSetCommonDraft,
            "ready" => SaveAction.CheckIn,
            "published" => SaveAction.Publish,
            "scheduled" => SaveAction.Schedule,
            "rejected" => SaveAction.Reject,
            "inreview" => SaveAction.RequestApproval,
            _ => SaveAction.None
        };
    }

    private static IReadOnlyList<AllowedStatusTransition> GetTransitions(PublicVersionStatus current, ApprovalDefinition? approvalDefinition)
    {
        // Only Draft and Rejected consult the approval definition; Ready, Scheduled and InReview
        // give the same lists with or without one. With an enabled definition, moving to Ready
        // requires approval and takes its comment flag from RequireCommentOnStart. Published and
        // Scheduled then require approval but never a comment. Rejected can always return to Draft
        // without approval. Any other status, including Published, yields an empty array, which
        // means no transition is offered.
        return current.ToString().ToLowerInvariant() switch
        {
            "draft" when approvalDefinition is not null => 
            [
                new(PublicVersionStatus.Ready, RequiresApproval: true, approvalDefinition.RequireCommentOnStart),
                new(PublicVersionStatus.Published, RequiresApproval: true, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: true, RequiresComment: false),
            ],
            "draft" =>
            [
                new(PublicVersionStatus.Ready, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Published, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: false, RequiresComment: false),
            ],
            "ready" =>
            [
                new(PublicVersionStatus.Draft, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Published, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: false, RequiresComment: false),
            ],
            "rejected" when approvalDefinition is not null =>
            [
                new(PublicVersionStatus.Draft, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Ready, RequiresApproval: true, approvalDefinition.RequireCommentOnStart),
                new(PublicVersionStatus.Published, RequiresApproval: true, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: true, RequiresComment: false),
            ],
            "rejected" =>
            [
                new(PublicVersionStatus.Draft, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Ready, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Published, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: false, RequiresComment: false),
            ],
            "scheduled" =>
            [
                new(PublicVersionStatus.Draft, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Ready, RequiresApproval: false, RequiresComment: false),
                new(PublicVersionStatus.Published, RequiresApproval: false, RequiresComment: false),
            ],
            "inreview" =>
            [
                new(PublicVersionStatus.Published, RequiresApproval: true, RequiresComment: false),
                new(PublicVersionStatus.Scheduled, RequiresApproval: true, RequiresComment: false),
            ],
            _ => Array.Empty<AllowedStatusTransition>()
        };
    }
}
