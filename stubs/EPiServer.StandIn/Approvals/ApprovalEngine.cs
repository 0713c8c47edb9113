/*
 * Stand-in for the CMS framework: decides approvals. A decision must name the active step; a
 * reviewer's decision needs the user to be a reviewer of that step for the version's language and,
 * unless self approval is allowed, not the user who started the review. Approving the last step, or
 * any approval by an administrator, publishes the version; rejecting marks it rejected. Both are
 * saved past the approval check and with full rights, in the deciding user's name.
 */
using System.Globalization;
using System.Security.Principal;
using EPiServer.Core;
using EPiServer.Data.Entity;
using EPiServer.DataAccess;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Approvals;

public sealed class ApprovalEngine : IApprovalEngine
{
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;

    /// <summary>
    /// The stores are resolved on use, since the content store may depend on the approval stores.
    /// </summary>
    public ApprovalEngine(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public Task ApproveAsync(int approvalId, string username, int stepIndex, ApprovalDecisionScope scope, string? comment) =>
        DecideAsync(approvalId, username, stepIndex, scope, comment, approve: true);

    public Task RejectAsync(int approvalId, string username, int stepIndex, ApprovalDecisionScope scope, string? comment) =>
        DecideAsync(approvalId, username, stepIndex, scope, comment, approve: false);

    public Task CommentAsync(int approvalId, string username, int stepIndex, string comment)
    {
        var approval = Approvals.Find(approvalId) ?? throw new MissingApprovalException($"There is no approval with ID {approvalId}.");
        lock (approval)
            approval.Comments.Add((username, stepIndex, comment));
        return Task.CompletedTask;
    }

    private ApprovalRepository Approvals => (ApprovalRepository)_services.GetRequiredService<IApprovalRepository>();

    private Task DecideAsync(int approvalId, string username, int stepIndex, ApprovalDecisionScope scope, string? comment, bool approve)
    {
        var approval = Approvals.Find(approvalId);
        if (approval is null || approval.Status != ApprovalStatus.InReview)
        {
            if (!approve && approval?.Status == ApprovalStatus.Approved)
                throw new ApprovalRejectionException($"The approval {approvalId} is already approved.");
            throw new MissingApprovalException($"There is no approval in review with ID {approvalId}.");
        }

        var definition = ((ApprovalDefinitionRepository)_services.GetRequiredService<IApprovalDefinitionRepository>()).Find(approval.DefinitionID);
        var contentRepository = _services.GetRequiredService<IContentRepository>();
        contentRepository.TryGet(approval.ContentLink, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out IContent? content);

        bool settled;
        lock (approval)
        {
            var steps = definition?.Steps ?? [];
            var step = approval.ActiveStepIndex < steps.Count ? steps[approval.ActiveStepIndex] : null;
            if (stepIndex != approval.ActiveStepIndex)
                throw new ApprovalStepIndexException($"Step {stepIndex} is not the active step of approval {approvalId}.", step?.Name);

            if (scope == ApprovalDecisionScope.ByReviewer && definition is not null && step is not null)
            {
                if (!IsReviewer(step, username, (content as ILocale)?.Language))
                    throw new ApprovalReviewerStepException($"The user '{username}' is not a reviewer of the active step.", step.Name);
                if (!definition.SelfApprove && string.Equals(approval.StartedBy, username, StringComparison.OrdinalIgnoreCase))
                    throw new ApprovalReviewerSelfApproveException($"The user '{username}' started the approval and may not decide it.");
            }

            var commentRequired = approve ? definition?.RequireCommentOnApprove : definition?.RequireCommentOnReject;
            if (commentRequired == true && string.IsNullOrWhiteSpace(comment))
                throw new ApprovalMissingCommentException("The approval definition requires a comment for this decision.");

            if (!string.IsNullOrWhiteSpace(comment))
                approval.Comments.Add((username, stepIndex, comment));

            settled = !approve || scope == ApprovalDecisionScope.ByAdmin || approval.ActiveStepIndex + 1 >= steps.Count;
            if (settled)
                approval.Status = approve ? ApprovalStatus.Approved : ApprovalStatus.Rejected;
            else
                approval.ActiveStepIndex++;
        }

        if (settled && content is not null)
        {
            // The decision is applied with full rights, in the deciding user's name.
            using var _ = PrincipalAccessor.Impersonate(new GenericPrincipal(new GenericIdentity(username), [ContentSecurityRepository.AdministratorsRole]));
            var writable = content is IReadOnly { IsReadOnly: true } readOnly ? (IContent)readOnly.CreateWritableClone() : content;
            contentRepository.Save(writable, (approve ? SaveAction.Publish : SaveAction.Reject) | SaveAction.ForceCurrentVersion | SaveAction.BypassApproval);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A user reviewer matches by name; a role reviewer matches the Everyone role or a role of the
    /// current principal when that principal is the deciding user. The reviewer's languages must
    /// include the version's language or the invariant culture.
    /// </summary>
    private bool IsReviewer(ApprovalDefinitionStep step, string username, CultureInfo? language)
    {
        var principal = _principalAccessor.Principal;
        var isCurrentUser = string.Equals(principal?.Identity?.Name, username, StringComparison.OrdinalIgnoreCase);
        return step.Reviewers.Any(r =>
            (r.Languages is null || r.Languages.Count == 0 || r.Languages.Any(l => l.Equals(CultureInfo.InvariantCulture) || l.Name == language?.Name))
            && (r.ReviewerType == ApprovalDefinitionReviewerType.User
                ? string.Equals(r.Name, username, StringComparison.OrdinalIgnoreCase)
                : string.Equals(r.Name, EveryoneRole.RoleName, StringComparison.OrdinalIgnoreCase)
                    || (isCurrentUser && r.Name is not null && principal!.IsInRole(r.Name))));
    }
}
