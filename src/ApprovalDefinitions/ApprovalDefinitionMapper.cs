/*
 * Translates approval definitions between the public contract and EPiServer.Approvals types.
 * MapToInternal(key, resourceType) resolves a content key to its approval reference Uri after an
 * Administer access check. MapToInternal(context, contract, key) checks for duplicate reviewers
 * and checks locales, records the first problem on the OperationContext and returns null. When
 * both checks pass, it builds a ContentApprovalDefinition. MapToPublic and its static helpers do
 * the reverse. An absent locale list becomes [InvariantCulture] internally, and an invariant-only
 * list maps back to null, so unrestricted reviewers round-trip.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Content.Problems;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContentReference = EPiServer.Core.ContentReference;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions
{
    internal sealed class ApprovalDefinitionMapper
    {
        private readonly ContentReferenceMapper _contentReferenceMapper;
        private readonly IContentLoader _contentLoader;
        private readonly IContentAccessEvaluator _contentAccessEvaluator;
        private readonly ILanguageBranchRepository _languageBranchRepository;

        public ApprovalDefinitionMapper(ContentReferenceMapper contentReferenceMapper, IContentLoader contentLoader, IContentAccessEvaluator contentAccessEvaluator, ILanguageBranchRepository languageBranchRepository)
        {
            _contentReferenceMapper = contentReferenceMapper;
            _contentLoader = contentLoader;
            _contentAccessEvaluator = contentAccessEvaluator;
            _languageBranchRepository = languageBranchRepository;
        }

        /// <summary>
        /// Returns null for any resource type other than Content or for a key that resolves to no
        /// content. Throws AccessDeniedException when the caller lacks Administer on the item.
        /// </summary>
        public Uri? MapToInternal(string key, ResourceType resourceType)
        {
            if (resourceType != ResourceType.Content)
                return null;

            // The second argument is the canBeSystemContainer flag, so system containers are not
            // accepted here.
            var contentLink = _contentReferenceMapper.MapToInternal(key, false);
            if (ContentReference.IsNullOrEmpty(contentLink))
                return null;

            var content = _contentLoader.Get<IContent>(contentLink);
            if (!_contentAccessEvaluator.HasAccess(content, null, AccessLevel.Administer))
                throw new Dalnonix.Cms.Service.V1.Content.Problems.AccessDeniedException($"Unable to access content item with key '{key}'.");

            return EPiServer.Approvals.ContentApprovals.Internal.ContentApprovalReferenceHelper.GetUri(contentLink, true);
        }

        /// <summary>
        /// Returns the public key, or null for a null or empty link.
        /// </summary>
        private string? MapToPublic(ContentReference contentLink)
        {
            if (!ContentReference.IsNullOrEmpty(contentLink))
                return _contentReferenceMapper.MapToPublic(contentLink).Key;

            return null;
        }

        /// <summary>
        /// When key is null, it is derived from the definition's ContentLink, which works only for
        /// ContentApprovalDefinition; otherwise InvalidOperationException is thrown. ResourceType
        /// is always Content.
        /// </summary>
        public ApprovalDefinition MapToPublic(string key, EPiServer.Approvals.ApprovalDefinition definition, bool isInherited = false)
        {
            if (key == null) key = MapToPublic((definition as EPiServer.Approvals.ContentApprovals.ContentApprovalDefinition)?.ContentLink) ?? throw new System.InvalidOperationException($"Failed to map key '{key}' to a content link.");

            return new ApprovalDefinition
            {
                Key = key,
                ResourceType = ResourceType.Content,
                IsEnabled = definition.IsEnabled,
                AllowSelfApproval = definition.SelfApprove,
                RequireComment = MapRequireCommentToPublic(definition),
                Steps = definition.Steps.Select(MapStepToPublic).ToList(),
                IsInherited = isInherited,
                Created = definition.Created.ToTimeStamp(),
                CreatedBy = definition.CreatedBy ?? string.Empty,
                LastModified = definition.Saved.ToTimeStamp(),
                LastModifiedBy = definition.SavedBy ?? string.Empty
            };
        }

        /// <summary>
        /// Checks run in order (duplicate reviewers, then locales) and the first failure ends the
        /// call. A null return means the problem is on context, so callers must check the context
        /// before using the result.
        /// </summary>
        public EPiServer.Approvals.ApprovalDefinition MapToInternal(OperationContext context, ApprovalDefinition contract, string key)
        {
            var contentLink = this._contentReferenceMapper.MapToInternal(key, false);

            foreach (var (step, i) in contract.Steps.Select((s, i) => (s, i)))
            {
                // Names are grouped case-insensitively, so "Editors" and "editors" in one step are
                // duplicates. The same name in different steps is allowed. Only the first
                // duplicate of the first offending step is reported, with a zero-based step index
                // in the path.
                var group = step.Reviewers.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);

                if (group != null)
                {
                    context.AddModelError($"Duplicate reviewer '{group.Key}'. Each reviewer must be unique within a step.", $"steps[{i}].reviewers");
                    return null!;
                }
            }

            // Distinct uses default case-sensitive comparison, so "en" and "EN" are each looked up
            // separately.
            var locales = contract.Steps
                .SelectMany(s => s.Reviewers.SelectMany(r => r?.Locales ?? []))
                .Distinct();

            foreach (var locale in locales)
                if (_languageBranchRepository.Load(locale) == null)
                {
                    // An unknown locale is reported as a 400 problem rather than a field-level
                    // model error.
                    context.Problem("InvalidOperation", $"The locale '{locale}' does not exist, locales have to be created before they can be used in approvals.", Microsoft.AspNetCore.Http.StatusCodes.Status400BadRequest);
                    return null!;
                }

            // Each comment flag is set by membership in RequireComment, so duplicate entries in
            // that list have no effect. Steps keep their input order.
            var definition = new EPiServer.Approvals.ContentApprovals.ContentApprovalDefinition
            {
                ContentLink = contentLink,
                IsEnabled = contract.IsEnabled,
                SelfApprove = contract.AllowSelfApproval,
                RequireCommentOnApprove = contract.RequireComment.Contains(ApprovalAction.Approve), 
                RequireCommentOnReject = contract.RequireComment.Contains(ApprovalAction.Reject),
                RequireCommentOnStart = contract.RequireComment.Contains(ApprovalAction.Start),
                Steps = contract.Steps.Select(MapStepToInternal).ToList()
            };

            return definition;
        }

        /// <summary>
        /// Output order is always Approve, Reject, Start, whatever order the definition was saved
        /// from.
        /// </summary>
        private static List<ApprovalAction> MapRequireCommentToPublic(EPiServer.Approvals.ApprovalDefinition definition)
        {
            var result = new List<ApprovalAction>();
            if (definition.RequireCommentOnApprove) result.Add(ApprovalAction.Approve);
            if (definition.RequireCommentOnReject) result.Add(ApprovalAction.Reject);
            if (definition.RequireCommentOnStart) result.Add(ApprovalAction.Start);
            return result;
        }

        private static ApprovalDefinitionStep MapStepToPublic(EPiServer.Approvals.ApprovalDefinitionStep step)
        {
            return new ApprovalDefinitionStep
            {
                Name = step.Name ?? string.Empty,
                Reviewers = step.Reviewers.Select(MapReviewerToPublic).ToList()
            };
        }

        /// <summary>
        /// Any reviewer type other than Role maps to User; the reverse mapping below defaults
        /// anything other than User to Role.
        /// </summary>
        private static ApprovalDefinitionReviewer MapReviewerToPublic(EPiServer.Approvals.ApprovalDefinitionReviewer reviewer)
        {
            return new ApprovalDefinitionReviewer
            {
                Name = reviewer.Name ?? string.Empty,
                Type = reviewer.ReviewerType == EPiServer.Approvals.ApprovalDefinitionReviewerType.Role ? SecurityIdentityType.Role : SecurityIdentityType.User,
                Locales = MapLanguagesToPublic(reviewer.Languages)
            };
        }

        /// <summary>
        /// Example: [Invariant, sv] gives ["sv"], and [Invariant] alone or an empty list gives
        /// null.
        /// </summary>
        private static List<string>? MapLanguagesToPublic(IList<CultureInfo>? languages)
        {
            if (languages is null || languages.Count == 0)
                return null;

            if (languages.Count == 1 && CultureInfo.InvariantCulture.Equals(languages[0]))
                return null;

            return languages.Where(l => !CultureInfo.InvariantCulture.Equals(l)).Select(l => l.Name).ToList();
        }

        private static EPiServer.Approvals.ApprovalDefinitionStep MapStepToInternal(Dalnonix.Cms.Contracts.V1.Content.ApprovalDefinitionStep step)
        {
            return new EPiServer.Approvals.ApprovalDefinitionStep
            {
                Name = step.Name,
                Reviewers = step.Reviewers.Select(MapReviewerToInternal).ToList()
            };
        }

        private static EPiServer.Approvals.ApprovalDefinitionReviewer MapReviewerToInternal(Dalnonix.Cms.Contracts.V1.Content.ApprovalDefinitionReviewer reviewer)
        {
            var languages = MapLocalesToInternal(reviewer.Locales);
            var type = reviewer.Type == SecurityIdentityType.User ? EPiServer.Approvals.ApprovalDefinitionReviewerType.User : EPiServer.Approvals.ApprovalDefinitionReviewerType.Role;

            return new EPiServer.Approvals.ApprovalDefinitionReviewer(reviewer.Name, languages, type);
        }

        /// <summary>
        /// No locales means [InvariantCulture], which MapLanguagesToPublic turns back into null.
        /// Named locales go through CultureInfo.GetCultureInfo, which throws
        /// CultureNotFoundException for names it does not recognise.
        /// </summary>
        private static IEnumerable<CultureInfo> MapLocalesToInternal(ICollection<string>? locales)
        {
            if (locales is null || locales.Count == 0)
                return [CultureInfo.InvariantCulture];

            return locales.Select(l => CultureInfo.GetCultureInfo(l));
        }
    }
}
