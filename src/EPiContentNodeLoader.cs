/*
 * Loads lightweight ContentNode records by content key or content reference and applies exposure
 * rules for deleted, blueprint, hidden system content, hidden content type and access. Both public
 * methods fetch through IContentNodeLoader and finish in HasAccess. HasAccess reads the node's
 * security descriptor and checks it against the current principal. When access is missing it
 * throws AccessDeniedException, unless throwWhenRestricted is false, in which case the method
 * returns null.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;

using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Problems;
using ContentReference = EPiServer.Core.ContentReference;
using ContentNode = EPiServer.DataAbstraction.ContentNode;
using ContentType = EPiServer.DataAbstraction.ContentType;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Handles loading <see cref="ContentNode"/> from EPiServer
/// </summary>
internal class EPiContentNodeLoader
{
    private readonly IContentNodeLoader _nodeLoader;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IContentSecurityRepository _contentSecurityRepository;
    private readonly IPrincipalAccessor _principalAccessor;

    public EPiContentNodeLoader(
        IContentNodeLoader contentNodeLoader,
        IContentTypeRepository contentTypeRepository,
        IContentSecurityRepository contentSecurityRepository,
        IPrincipalAccessor principalAccessor)
    {
        _nodeLoader = contentNodeLoader;
        _contentTypeRepository = contentTypeRepository;
        _contentSecurityRepository = contentSecurityRepository;
        _principalAccessor = principalAccessor;
    }

    /// <summary>
    /// This convenience method will extract the content guid and the locale
    /// </summary>
    public Task<ContentNode?> GetNodeAsync(
        string key,
        bool allowDeleted = false,
        bool allowHiddenContent = false,
        bool allowHiddenContentType = false,
        bool throwWhenRestricted = true,
        CancellationToken cancellationToken = default)
    {
        // The key checks run synchronously and return completed tasks, so an empty, hidden or
        // unparsable key never starts the node lookup.
        if (string.IsNullOrEmpty(key)) return Task.FromResult<ContentNode?>(null);

        if (!allowHiddenContent && SystemContent.Hidden.Contains(key))
        {
            return Task.FromResult<ContentNode?>(null);
        }
        if (!ContentKey.TryParseToGuid(key, out var guid)) return Task.FromResult<ContentNode?>(null);

        return GetNodeCoreAsync();

        // The local function captures guid, the flags and the token, keeping the awaited work
        // separate from the synchronous validation above it.
        async Task<ContentNode?> GetNodeCoreAsync()
        {
            var node = await _nodeLoader.GetAsync(guid, cancellationToken);

            // Because && binds tighter than ||, a node is rejected when it is missing, when it is
            // deleted while allowDeleted is false, or when it is a blueprint whatever the flags
            // say.
            if (node is null || !allowDeleted && node.Deleted.HasValue || node.IsBlueprint)
            {
                return null;
            }

            if (!allowHiddenContentType)
            {
                ContentType type = _contentTypeRepository.Load(node.ContentTypeID);
                if (SystemContentTypes.HiddenContent.Contains(type.GUID))
                {
                    return null;
                }
            }
            return HasAccess(node, throwWhenRestricted) ? node : null;
        }
	}

	public async Task<ContentNode?> GetNodeAsync(ContentReference contentLink,
		bool allowDeleted = false,
		bool allowHiddenContent = false,
		bool allowHiddenContentType = false,
		bool throwWhenRestricted = true,
		CancellationToken cancellationToken = default)
	{
		if (ContentReference.IsNullOrEmpty(contentLink))
		{
			return null;
		}

		var node = await _nodeLoader.GetAsync(contentLink, cancellationToken);

		if (node is null || !allowDeleted && node.Deleted.HasValue || node.IsBlueprint)
		{
			return null;
		}

		// This hidden-key check must come after loading, because only the node supplies the GUID
		// to format into a key. The key overload checks its key before loading.
		if (!allowHiddenContent)
		{
			if (SystemContent.Hidden.Contains(ContentKey.FormatAsKey(node.ContentGuid)))
			{
				return null;
			}
		}

		if (!allowHiddenContentType)
		{
			ContentType type = _contentTypeRepository.Load(node.ContentTypeID);
			if (SystemContentTypes.HiddenContent.Contains(type.GUID))
			{
				return null;
			}
		}
        return HasAccess(node, throwWhenRestricted) ? node : null;
	}

    private bool HasAccess(ContentNode node, bool throwWhenRestricted)
    {
        // A null security descriptor means "no ACL entries" = unrestricted for all users
        // (the ACL-entries model is additive-allow, no entries = full access).
        // Deleted nodes require Read and Edit access to retrieve; everything else requires Read.
        // Callers already filter blueprints, so no blueprint check is needed here.
        var descriptor = _contentSecurityRepository.Get(node.ContentLink);
        // The principal is read from the accessor at the moment of the check, so the result
        // depends on the user of the current request.
        bool hasAccess = descriptor is null || (node.Deleted.HasValue ? descriptor.HasAccess(_principalAccessor.Principal, AccessLevel.Read | AccessLevel.Edit)
            : descriptor.HasAccess(_principalAccessor.Principal, AccessLevel.Read));

        if (!hasAccess && throwWhenRestricted)
        {
            throw new Problems.AccessDeniedException($"Unable to access content item with key '{ContentKey.FormatAsKey(node.ContentGuid)}'.");
        }

        return hasAccess;
    }
}
