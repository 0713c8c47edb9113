/*
 * Copies content node data between the public contract and the platform's own objects.
 * MapToInternal updates an existing internal node from a public one: it checks that the content
 * type is unchanged and sets the parent from either the owner or the container. Failures are
 * reported on the mapping context and signalled by returning false. The two MapToPublic overloads
 * build the public node from a stored content node or from a loaded content item. They give system
 * content a reduced shape and let owner take precedence over container.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Extensions;
using PublicApi = Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class ContentNodeMapper(ContentTypeMapper contentTypeMapper, ContentReferenceMapper contentReferenceMapper)
{
    public bool MapToInternal(MappingContext<PublicApi.ContentNode, ContentNode> context)
    {
        // The internal node must already exist, since its current content type is the reference
        // for the check below.
        if (context.Internal is null)
        {
            throw new ArgumentException("ContentNodeMapper requires that context.Internal is assigned.");
        }

        if (!String.IsNullOrEmpty(context.Public.ContentType))
        {
            // A public type that maps to a different ID than the stored one is rejected with
            // status 400. An empty public type skips the check and keeps the stored type.
            if (contentTypeMapper.MapToInternal(context.Public.ContentType) != context.Internal.ContentTypeID)
            {
                context.Problem("InvalidOperation", $"The provided content type '{context.Public.ContentType}' does not match the existing content type '{contentTypeMapper.MapToPublic(context.Internal.ContentTypeID)}'. Changing the content type on an existing content node is not supported.", 400);
                return false;
            }

            context.Internal.ContentTypeID = contentTypeMapper.MapToInternal(context.Public.ContentType);
        }

        // Owner takes precedence: when it is set, the parent becomes the owner and the method
        // returns at once, so any Container value is ignored.
        if (!String.IsNullOrEmpty(context.Public.Owner))
        {
            var owner = contentReferenceMapper.MapToInternalOwner(context.Public.Owner, true);
            // A null or empty owner reference is reported against the owner field and stops the
            // mapping.
            if (ContentReference.IsNullOrEmpty(owner))
            {
                context.AddModelError($"Content item with key '{context.Public.Owner}' doesn't support assets.", "owner");
                return false;
            }

            context.Internal.ParentLink = owner;
            return true;
        }

        if (!String.IsNullOrEmpty(context.Public.Container))
        {
            var container = contentReferenceMapper.MapToInternalContainer(context.Public.Container);
            // An unresolved container is reported against the container field. With neither owner
            // nor container set, the parent link is left unchanged.
            if (ContentReference.IsNullOrEmpty(container))
            {
                context.AddModelError($"Unable to find a content item with the key '{context.Public.Container}'.", "container");
                return false;
            }

            context.Internal.ParentLink = container;
        }

        return true;
    }

    /// <summary>
	/// Converts the provided <paramref name="internalContentNode"/> object to a <see cref="PublicApi.ContentNode"/> object.
	/// </summary>
	/// <param name="internalContentNode">The internal content node object to convert.</param>
	/// <returns>A <see cref="PublicApi.ContentNode"/> object representing the content node.</returns>
    public PublicApi.ContentNode MapToPublic(ContentNode internalContentNode)
    {
        var contentType = contentTypeMapper.MapToPublic(internalContentNode.ContentTypeID);

        // Content whose GUID is in SystemContent.AllGuids gets only key, type and container, while
        // timestamps, owner and locales stay at their defaults.
        if (SystemContent.AllGuids.Contains(internalContentNode.ContentGuid))
        {
            var systemKey = Contracts.V1.Content.ContentKey.FormatAsKey(internalContentNode.ContentGuid);

            return new PublicApi.ContentNode
            {
                Key = systemKey,
                ContentType = contentType,
                Container = contentReferenceMapper.MapToPublicContainer(internalContentNode.ContentLink, internalContentNode.ParentLink, internalContentNode.Deleted.HasValue) ?? String.Empty
            };
        }
        var container = contentReferenceMapper.MapToPublicContainer(internalContentNode.ContentLink, internalContentNode.ParentLink, internalContentNode.Deleted.HasValue) ?? String.Empty;
        var owner = contentReferenceMapper.MapToPublicOwner(internalContentNode.ContentLink, internalContentNode.ParentLink, internalContentNode.Deleted.HasValue) ?? String.Empty;

        // Container is cleared whenever an owner exists, so at most one of the two is set.
        // PrimaryLocale is empty when the node has no master language.
        var result = new PublicApi.ContentNode
        {
            Key = Contracts.V1.Content.ContentKey.FormatAsKey(internalContentNode.ContentGuid),
            ContentType = contentType,
            Container = String.IsNullOrEmpty(owner) ? container : String.Empty,
            Owner = owner,
            Created = internalContentNode.Created,
            CreatedBy = internalContentNode.CreatedBy,
            LastModified = internalContentNode.Saved,
            LastModifiedBy = internalContentNode.SavedBy,
            Deleted = internalContentNode.Deleted,
            DeletedBy = internalContentNode.DeletedBy,
            Locales = [.. internalContentNode.Languages.Select(l => l.Name)],
            PrimaryLocale = internalContentNode.MasterLanguage?.Name ?? string.Empty
        };

        return result;
    }

    public PublicApi.ContentNode MapToPublic(IContent internalContent)
    {
        var contentType = contentTypeMapper.MapToPublic(internalContent.ContentTypeID);

        // System content is handled the same way as in the ContentNode overload.
        if (SystemContent.AllGuids.Contains(internalContent.ContentGuid))
        {
            var systemKey = Contracts.V1.Content.ContentKey.FormatAsKey(internalContent.ContentGuid);

            return new PublicApi.ContentNode
            {
                Key = systemKey,
                ContentType = contentType,
                Container = contentReferenceMapper.MapToPublicContainer(internalContent.ContentLink, internalContent.ParentLink, internalContent.IsDeleted) ?? String.Empty
            };
        }
        var container = contentReferenceMapper.MapToPublicContainer(internalContent.ContentLink, internalContent.ParentLink, internalContent.IsDeleted) ?? String.Empty;
        var owner = contentReferenceMapper.MapToPublicOwner(internalContent.ContentLink, internalContent.ParentLink, internalContent.IsDeleted) ?? String.Empty;
        // Content that lacks IChangeTrackable gets MinValue timestamps and empty user names.
        // Content that lacks ILocalizable gets a single empty locale and an empty primary locale.
        var changeTrackable = internalContent as IChangeTrackable;
        var localizable = internalContent as ILocalizable;


        // LastModifiedBy is always empty here, unlike the ContentNode overload, which copies
        // SavedBy.
        var result = new PublicApi.ContentNode
        {
            Key = Contracts.V1.Content.ContentKey.FormatAsKey(internalContent.ContentGuid),
            ContentType = contentType,
            Container = String.IsNullOrEmpty(owner) ? container : String.Empty,
            Owner = owner,
            Created = changeTrackable?.Created.ToTimeStamp() ?? DateTimeOffset.MinValue,
            CreatedBy = changeTrackable?.CreatedBy ?? "",
            LastModified = changeTrackable?.Saved.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModifiedBy = "",
            Deleted = changeTrackable?.Deleted.ToDateTimeOffset(),
            DeletedBy = changeTrackable?.DeletedBy ?? string.Empty,
            Locales = localizable is null ? [""] : [.. localizable.ExistingLanguages.Select(l => l.Name)],
            PrimaryLocale = localizable?.MasterLanguage!.Name ?? string.Empty
        };

        return result;
    }

}
