/*
 * Converts between internal CMS content references and the public contract's key-based
 * ContentReference, in both directions, and resolves a content item's public container and owner.
 * Outbound methods go through the permanent link mapper to turn a reference into a content GUID
 * formatted as a key. Inbound methods either load the content through the content loader with a
 * read access check, or, when that check is skipped, parse the key as a GUID and look it up in the
 * permanent link mapper. Deleted content in the waste basket is reported against the parent
 * recorded by the restore repository. Lookups that find nothing return an empty reference, an
 * empty key or null.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web;
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Globalization;
using ContentReference = Dalnonix.Cms.Contracts.V1.Content.ContentReference;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class ContentReferenceMapper
{
    readonly IPermanentLinkMapper _permanentLinkMapper;
    readonly IParentRestoreRepository _parentRestoreRepository;
    readonly ContentAssetHelper _contentAssetHelper;
    private readonly EPiContentLoader _epiLoader;

    /// <summary>
    /// All four dependencies are required, so a missing one fails here with ArgumentNullException
    /// instead of at first use.
    /// </summary>
    public ContentReferenceMapper(IPermanentLinkMapper permanentLinkMapper, IParentRestoreRepository parentRestoreRepository, ContentAssetHelper contentAssetHelper, EPiContentLoader epiLoader)
    {
        _permanentLinkMapper = permanentLinkMapper ?? throw new ArgumentNullException(nameof(permanentLinkMapper));
        _parentRestoreRepository = parentRestoreRepository ?? throw new ArgumentNullException(nameof(parentRestoreRepository));
        _contentAssetHelper = contentAssetHelper ?? throw new ArgumentNullException(nameof(contentAssetHelper));
        _epiLoader = epiLoader ?? throw new ArgumentNullException(nameof(epiLoader));
    }

    /// <summary>
    /// Don't use this method in Public endpoints.
    /// Use <see cref="MapToPublic(Guid,string)"/> instead.
    /// </summary>
    public ContentReference MapToPublic(EPiServer.Core.ContentReference contentLink)
    {
        // Null or empty references skip the lookup and map straight to the public empty reference.
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentLink))
        {
            return ContentReference.Empty;
        }

        // The permanent link supplies the content GUID that becomes the public key.
        var permanentLink = _permanentLinkMapper.Find(contentLink);
        if (permanentLink is not null)
        {
            // Version carries the WorkID only when it is positive. A reference with WorkID 0 gets
            // an empty Version, and one with WorkID 12 gets "12". Source is the provider name, or
            // empty when that is null.
            return new ContentReference(permanentLink.Guid.FormatAsKey())
            {
                Version = contentLink.WorkID > 0 ? contentLink.WorkID.ToString(CultureInfo.InvariantCulture) : "",
                Source = permanentLink.ContentReference.ProviderName ?? string.Empty
            };
        }

        // References with no permanent link map to the empty reference without raising an error.
        return ContentReference.Empty;
    }

    /// <summary>
    /// The key is always built from the given GUID, even when no permanent link exists. The lookup
    /// only decides whether the provider name is filled in as the last constructor argument.
    /// </summary>
    public ContentReference MapToPublic(Guid contentGuid, string? language = null)
    {
        var permanentLink = _permanentLinkMapper.Find(contentGuid);

        if (permanentLink is null)
        {
            return new ContentReference(contentGuid.FormatAsKey(), language ?? string.Empty);
        }

        return new ContentReference(contentGuid.FormatAsKey(), language ?? string.Empty, string.Empty, permanentLink.ContentReference.ProviderName ?? string.Empty);
    }

    /// <summary>
    /// Use this method in Public endpoints.
    /// Note that it may not allow you to jump branches if you pass in a direct id.
    /// </summary>
    /// <returns>empty if not found.</returns>
    public EPiServer.Core.ContentReference MapToInternal(string key, bool allowHiddenContent = false, bool validateAccessRights = true)
    {
        // With access checks on, resolution goes through the content loader at read access level,
        // passing allowHiddenContent through. A null result becomes the empty reference.
        if (validateAccessRights)
        {
            var content = _epiLoader.GetContentVersion(key, "", "", false, false, false, allowHiddenContent, false, false, true, AccessLevel.Read);
            return content?.ContentLink ?? EPiServer.Core.ContentReference.EmptyReference;
        }

        // Without access checks, hidden system keys are refused unless the caller allows hidden
        // content.
        if (!allowHiddenContent && SystemContent.Hidden.Contains(key))
        {
            return EPiServer.Core.ContentReference.EmptyReference;
        }

        // On this path only keys that parse as a GUID can resolve; anything else returns empty.
        if (!ContentKey.TryParseToGuid(key, out var contentGuid))
        {
            return EPiServer.Core.ContentReference.EmptyReference;
        }

        var permanentLink = _permanentLinkMapper.Find(contentGuid);
        return permanentLink?.ContentReference ?? EPiServer.Core.ContentReference.EmptyReference;
    }

    /// <summary>
    /// Use this method in Public endpoints.
    /// </summary>
    /// <returns>empty if not found.</returns>
    public EPiServer.Core.ContentReference MapToInternal(string key, string version)
    {
        // Resolves a specific version at read access level; hidden content is not allowed on this
        // path.
        var content = _epiLoader.GetContentVersion(key, version, "", false, false, false, false, false, false, true, AccessLevel.Read);
        return content?.ContentLink ?? EPiServer.Core.ContentReference.EmptyReference;
    }

    public EPiServer.Core.ContentReference MapToInternal(Dalnonix.Cms.Contracts.V1.Content.ContentReference contentReference)
    {
        // Resolves a public contract reference through the loader; if nothing loads, the result is
        // empty.
        IContent? content = _epiLoader.GetContentVersion(contentReference, false, false, false);
        return content?.ContentLink ?? EPiServer.Core.ContentReference.EmptyReference;
    }

    /// <summary>
    /// Use this method in Public endpoints.
    /// </summary>
    /// <returns>null if missing</returns>
    public string? MapToPublicContainer(EPiServer.Core.IContent content)
    {
        // The container is the public key of the parent, resolved by the overload below.
        return MapToPublicContainer(content.ContentLink, content.ParentLink, content.IsDeleted);
    }

    public string? MapToPublicContainer(EPiServer.Core.ContentReference contentLink, EPiServer.Core.ContentReference parentLink, bool isDeleted)
    {
        // Deleted content sitting in the waste basket reports its original parent from the restore
        // repository, so the container is not the waste basket.
        if (isDeleted && parentLink == EPiServer.Core.ContentReference.WasteBasket)
        {
            var originalParent = _parentRestoreRepository.GetParentLink(contentLink);
            var publicOriginalParent = MapToPublic(originalParent);
            return publicOriginalParent?.Key ?? string.Empty;
        }
        else
        {
            var publicParent = MapToPublic(parentLink);
            return publicParent.Key;
        }
    }

    /// <summary>
    /// Use this method in Public endpoints.
    /// </summary>
    /// <returns>empty if not found.</returns>
    public EPiServer.Core.ContentReference MapToInternalContainer(string? container)
    {
        // Null, empty or whitespace input returns empty without a lookup. Any other value goes
        // through MapToInternal with the default access check and with hidden content disallowed.
        if (string.IsNullOrWhiteSpace(container))
        {
            return EPiServer.Core.ContentReference.EmptyReference;
        }
        return MapToInternal(container);
    }


    /// <summary>
    /// Use this method in Public endpoints.
    /// If the content is a content asset this will return key to the owner, typically the page it is attached to.
    /// </summary>
    /// <returns>null if missing</returns>
    public string? MapToPublicOwner(EPiServer.Core.IContent content)
    {
        return MapToPublicOwner(content.ContentLink, content.ParentLink, content.IsDeleted);
    }

    /// <summary>
    /// Every failure in this method, including exceptions thrown by the loader or the asset helper,
    /// ends in a null result.
    /// </summary>
    public string? MapToPublicOwner(EPiServer.Core.ContentReference contentReference, EPiServer.Core.ContentReference parentLink, bool isDeleted)
    {
        try
        {
            // For trashed content, ownership is worked out from the parent it had before deletion.
            if (isDeleted && parentLink == EPiServer.Core.ContentReference.WasteBasket)
            {
                var originalParent = _parentRestoreRepository.GetParentLink(contentReference);
                // If that original parent loads as a content asset with a non-empty owner ID, its
                // owner's GUID is returned directly. The load allows hidden content types, as asset
                // folders are.
                if (_epiLoader.GetContent(originalParent, allowHiddenContent: true, requiredAccess: AccessLevel.Read) is IContentAsset contentAsset && contentAsset.ContentOwnerID != Guid.Empty)
                {
                    return contentAsset.ContentOwnerID.FormatAsKey();
                } else
                {
                    // Otherwise the owner lookup below runs against the original parent instead of
                    // the trashed item.
                    contentReference = originalParent;
                }
            }

            // A null owner means the content is not attached to an owner, and the method returns
            // null.
            var owner = _contentAssetHelper.GetAssetOwner(contentReference);
            if (owner == null)
            {
                return null;
            }

            return owner.ContentGuid.FormatAsKey();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Use this method in Public endpoints.
    /// If the asset folder is missing and createAssetFolderIfMissing is set, it will be created.
    /// </summary>
    /// <returns>empty if not found.</returns>
    public EPiServer.Core.ContentReference MapToInternalOwner(string owner, bool createAssetFolderIfMissing)
    {
        // The owner key is resolved with the default read access check; an unknown or inaccessible
        // owner gives an empty result.
        var ownerContentLink = MapToInternal(owner);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(ownerContentLink))
        {
            return EPiServer.Core.ContentReference.EmptyReference;
        }

        try
        {
            // The flag chooses between only finding the owner's asset folder and finding or
            // creating it. Exceptions from either call are swallowed and fall through to the empty
            // result.
            var assetFolder = createAssetFolderIfMissing ? _contentAssetHelper.GetOrCreateAssetFolder(ownerContentLink) : _contentAssetHelper.GetAssetFolder(ownerContentLink);
            return assetFolder?.ContentLink ?? EPiServer.Core.ContentReference.EmptyReference;
        }
        catch
        {
            // Ignore errors
        }

        return EPiServer.Core.ContentReference.EmptyReference;
    }
}
