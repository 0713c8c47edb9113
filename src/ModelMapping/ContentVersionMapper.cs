/*
 * Maps one content version in both directions between the public ContentVersion contract and the
 * CMS IContent. MapToInternalAsync fills an IContent that the caller has already put on the
 * context. It checks the content type, may switch to a new language branch, and then copies the
 * name, routes, publish dates, binding, properties, media blob and composition. Most bad input is
 * recorded as errors or problems on the context instead of being thrown. MapToPublic reads an
 * IContent back into a ContentVersion, including status, version number, timestamps and the public
 * properties. The static status and version converters serve both directions.
 */
using EPiServer;
using EPiServer.ContentBindings;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.SpecializedProperties;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;
using Dalnonix.Cms.Service.V1.Problems;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentData = Dalnonix.Cms.Contracts.V1.Content.ContentData;
using ContentReference = EPiServer.Core.ContentReference;
using MediaData = Dalnonix.Cms.Contracts.V1.Content.MediaData;
using PropertyData = EPiServer.Core.PropertyData;
using VersionStatus = EPiServer.Core.VersionStatus;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class ContentVersionMapper
{
    
    /// <summary>
    /// Only the constructor assigns these collaborators, so all per-call state travels in the
    /// mapping contexts.
    /// </summary>
    private IContentRepository contentRepository;
    private ILanguageBranchRepository languageBranchRepository;
    private IContentTypeRepository epiContentTypeRepository;
    private ContentTypeMapper contentTypeMapper;
    private ContentBindingMapper contentBindingMapper;
    private CompositionMapper compositionMapper;
    private ContentReferenceMapper contentReferenceMapper;
    private PropertyDataMapper propertyDataMapper;
    private JsonPropertyMapper jsonPropertyMapper;
    private IBlobFactory blobFactory;

    public ContentVersionMapper(IContentRepository contentRepository, ILanguageBranchRepository languageBranchRepository, IContentTypeRepository epiContentTypeRepository, ContentTypeMapper contentTypeMapper, ContentBindingMapper contentBindingMapper, CompositionMapper compositionMapper, ContentReferenceMapper contentReferenceMapper, PropertyDataMapper propertyDataMapper, JsonPropertyMapper jsonPropertyMapper, IBlobFactory blobFactory)
    {
        this.contentRepository = contentRepository;
        this.languageBranchRepository = languageBranchRepository;
        this.epiContentTypeRepository = epiContentTypeRepository;
        this.contentTypeMapper = contentTypeMapper;
        this.contentBindingMapper = contentBindingMapper;
        this.compositionMapper = compositionMapper;
        this.contentReferenceMapper = contentReferenceMapper;
        this.propertyDataMapper = propertyDataMapper;
        this.jsonPropertyMapper = jsonPropertyMapper;
        this.blobFactory = blobFactory;
    }

    /// <summary>
    /// Options for mapping a content version.
    /// </summary>
    /// <param name="SkipValidation">if set to <c>true</c> [skip validation].</param>
    /// <param name="InternalContent">If provided it will not create a new internal content but instead use this and return it.</param>
    /// <param name="AllowNewLocale">Allow setting a locale that does not already exist. Used when create locale on existing content.</param>
    /// <param name="Patch">True if the output of the mapping should compare the values compared to existing and only changes should be applied. Saving PropertyData is not allowed for this mode (only allowed when used in Blocks).</param>
    /// <param name="AllowSystemContainer">Allow using a system container.</param>
    public record struct MappingOptions(bool SkipValidation, IContent? InternalContent = default, bool AllowNewLocale = false, bool Patch = false, bool AllowSystemContainer = false);

    public async Task<bool> MapToInternalAsync(ContentVersionMappingContext context)
    {
        // The caller must create or load the target content first, because every later step writes
        // into context.Internal.
        if (context.Internal == null) { throw new ArgumentException("ContentVersionMapper requires that the Interal object is created before calling."); }

        if (!ValidateContentType(context)) { return false; }

        // A locale that differs from the loaded content's locale means the request targets another
        // language of the same item.
        if (!String.IsNullOrEmpty(context.Public.Locale) && context.Public.Locale != context.Internal.Locale())
        {
            if (!context.Internal.CanReturnLocale())
            {
                context.ProblemIfNone("InvalidOperation", $"The provided locale '{context.Public.Locale}' does not match the existing content locale '{context.Internal.Locale()}'. Content type '{context.Public.ContentType}' does not support creating new locales.", 400);
                return false;
            }

            // When the content is localizable, context.Internal is replaced by a new language
            // branch of the same ContentLink. Every later step, and the caller, then works on that
            // branch and not on the original.
            if (context.Internal.IsLocalizable())
            {
                CultureInfo? culture = MapLocaleToInternal(context, context.Public.Locale);
                if (culture == null) { return false; }
                context.Internal = contentRepository.CreateLanguageBranch<IContent>(context.Internal.ContentLink, culture);
            }
        }

        // The name is always overwritten, including with a null or empty DisplayName.
        context.Internal.Name = context.Public.DisplayName;
        // Routable content always takes the payload's segment, which may be empty. Non-routable
        // content only rejects a segment that was actually supplied.
        if (context.Internal is IRoutable routable)
        {
            routable.RouteSegment = context.Public.RouteSegment;
        }
        else if (!String.IsNullOrEmpty(context.Public.RouteSegment))
        {
            context.AddModelError("A route segment should not be provided when creating content of a non-routable content type.", context.GetMemberPath("routeSegment"));
            return false;
        }

        if (context.Internal is PageData page)
        {
            page.ExternalURL = context.Public.SimpleRoute;
        }
        else if (!String.IsNullOrEmpty(context.Public.SimpleRoute))
        {
            context.AddModelError("A simple route can only be set on pages and experiences.", context.GetMemberPath("simpleRoute"));
            return false;
        }

        // For versionable content, a missing published or expired timestamp clears StartPublish or
        // StopPublish. Provided timestamps are stored in UTC; for example, 10:00+02:00 is stored
        // as 08:00.
        if (context.Internal is IVersionable versionable)
        {
            versionable.Variation = context.Public.Variation;
            versionable.StartPublish = context.Public.Published?.UtcDateTime;
            versionable.StopPublish = context.Public.Expired?.UtcDateTime;
        }
        else
        {
            if (context.Public.Published.HasValue)
            {
                context.AddModelError("The current content type does not support assigning a published timestamp.", context.GetMemberPath("published"));
                return false;
            }
            if (context.Public.Expired.HasValue)
            {
                context.AddModelError("The current content type does not support assigning an expired timestamp.", context.GetMemberPath("expired"));
                return false;
            }
        }

        if (context.Internal is IContentBindable bindable)
        {
            bindable.Binding = contentBindingMapper.ToInternal(context.Public.Binding);
        }

        // The property JSON is parsed against the context's content type when it is set, and
        // otherwise against the type named in the payload.
        ContentData publicContentData = await jsonPropertyMapper.FromJsonAsync(
            context,
            context.ContentType ?? context.Public.ContentType,
            context.Public,
            context.Path
        );

        foreach (var prop in publicContentData.Properties)
        {
            var internalProperty = context.Internal.Property.Get(prop.Key);
            // An unknown property key adds an error and the loop continues, so all unknown keys in
            // one request are reported together.
            if (internalProperty == null)
            {
                context.AddModelError($"Specified property is not defined on associated ContentType", context.GetMemberPath("properties." + prop.Key));
            }
            else
            {
                // On the master language, every property is mapped. On other languages, a
                // language-specific non-block property is mapped directly. Anything else must
                // first pass ValidateNonLanguageSpecificProperty, which checks that the value sent
                // equals what is already stored.
                if (context.Internal.IsMasterLanguage() || (!(internalProperty is IPropertyBlock) && internalProperty.IsLanguageSpecific) || ValidateNonLanguageSpecificProperty(context, prop.Value, internalProperty, context.Internal.MasterLanguage(), prop.Key))
                {
                    // A non-language-specific leaf that passed the equality check on a non-master
                    // language is not written, because it already holds that value.
                    if (internalProperty.IsLanguageSpecific || context.Internal.IsMasterLanguage() || internalProperty is IPropertyBlock)
                    {
                        MapPropertyToInternal(context, prop, internalProperty, context.Internal);
                    }
                }
            }
        }

        // Properties missing from the payload are cleared unless this is a patch of a
        // non-variation version that sends properties. For example, a Patch request sending only
        // "title" on a plain version keeps every other property, while the same request without
        // Patch clears them.
        if (context.Public.IsPatchVersion() || !context.Patch || publicContentData.Properties.Count == 0)
        {
            foreach (var internalProperty in context.Internal.Property.Where(c => !c.IsMetaData && !publicContentData.Properties.ContainsKey(c.Name)))
            {
                // Metadata, merged and already-null properties are left untouched.
                if (!internalProperty.IsMerged && !internalProperty.IsNull)
                {
                    this.propertyDataMapper.ClearProperty(internalProperty);
                }
            }
        }

        if (context.Internal is IContentMedia media)
        {
            // Media content must name its file. The checks run in order, and only the first
            // failing one adds an error.
            if (context.Public.Media == null || String.IsNullOrEmpty(context.Public.Media.Key))
            {
                context.AddModelError("Media content must be provided for media content types.", context.GetMemberPath("media"));
            }
            else if (media.BinaryData != null && Path.GetExtension(media.BinaryData.ID.Segments[^1]) != Path.GetExtension(context.Public.Media.Key))
            {
                context.AddModelError("The media file extension cannot be changed.", context.GetMemberPath("media"));
            }
            else if (GetMediaBlobId(media.BinaryDataContainer, context.Public.Media.Key) is not Uri blobId)
            {
                context.AddModelError("The media key must be a file name.", context.GetMemberPath("media"));
            }
            else
            {
                // The blob is only referenced by its ID in the media's own container. No file data
                // is copied here.
                media.BinaryData = blobFactory.GetBlob(blobId);
            }
        }

        if (context.Public.Composition != null)
        {
            // Composition is mapped by a child context under the "composition" member path, and it
            // writes into the same, possibly replaced, Internal content.
            CompositionMappingContext compositionContext = new(context, "composition") { Public = context.Public.Composition, Internal = context.Internal };
            await compositionMapper.MapToInternalAsync(compositionContext);
        }

        return true;
    }


    public ContentVersion MapToPublic(IContent internalContent, Guid? internalId = default)
    {
        // The output direction accepts any IContent. Capabilities such as versioning, change
        // tracking, binding and media are optional and are probed with as-casts.
        ArgumentNullException.ThrowIfNull(internalContent, nameof(internalContent));

        var internalContentAsChangeTrackable = internalContent as IChangeTrackable;
        var versionable = internalContent as IVersionable;

        contentReferenceMapper.MapToPublicContainer(internalContent);
        contentReferenceMapper.MapToPublicOwner(internalContent);

        // The content type is loaded once and used both for the public type name and for deciding
        // which properties are public.
        var contentType = epiContentTypeRepository.Load(internalContent.ContentTypeID);
        // Fallbacks for content without those capabilities: the key uses internalId when given and
        // otherwise the content's own GUID. Version is "" when there is no work ID. Status is
        // Published when the content is not versionable. LastModified is DateTimeOffset.MinValue
        // when the content is not change-trackable.
        var result = new ContentVersion
        {
            Key = ContentKey.FormatAsKey(internalId ?? internalContent.ContentGuid),
            ContentType = contentType.Name,
            Locale = internalContent.Locale(),
            Version = MapToPublic(internalContent.ContentLink) ?? "",
            Variation = versionable?.Variation ?? string.Empty,
            DisplayName = internalContent.Name,
            Published = versionable?.StartPublish?.ToTimeStamp(),
            Expired = versionable?.StopPublish?.ToTimeStamp(),
            Status = MapToPublic(versionable?.Status ?? VersionStatus.Published),
            DelayPublishUntil = versionable?.Status == VersionStatus.DelayedPublish ? versionable.StartPublish.ToTimeStamp() : null,
            LastModified = internalContentAsChangeTrackable?.Saved.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModifiedBy = internalContentAsChangeTrackable?.ChangedBy ?? string.Empty,
            RouteSegment = internalContent.RouteSegment(),
            SimpleRoute = internalContent is PageData page ? FormatSimpleRoute(page.ExternalURL) : string.Empty,
            Binding = internalContent is IContentBindable bindable ? contentBindingMapper.ToPublic(bindable.Binding) : null,
            Composition = compositionMapper.MapToPublic(internalContent),
            Media = (internalContent is IContentMedia media && media?.BinaryData?.ID != null) ? new MediaData { Key = media.BinaryData.ID.Segments[^1] } : null,
        };

        // Only properties that pass ShouldBePublic are exported. Each value is mapped using the
        // version's own locale.
        foreach (var prop in internalContent.Property.Where(p => p.ShouldBePublic(contentType, this.epiContentTypeRepository)))
        {
            result.Properties[prop.Name] = new Contracts.V1.Content.PropertyData
            {
                Value = propertyDataMapper.MapToPublic(prop, result.Locale, false),
            };
        }

        return result;
    }

    /// <summary>
    /// Returns false after recording a 400 problem when the payload names a different content type
    /// than the loaded content.
    /// </summary>
    private bool ValidateContentType(ContentVersionMappingContext context)
    {
        // Outside patch mode, a missing content type or missing content skips the comparison. In
        // patch mode the comparison always runs.
        if (!context.Patch)
        {
            if (string.IsNullOrEmpty(context.Public.ContentType) || context.Internal == null) { return true; }
        }

        int typeId = contentTypeMapper.MapToInternal(context.Public.ContentType);
        // For example, a payload type that maps to ID 12 while the loaded content has type ID 7
        // fails here, and the message names the existing type's public name.
        if (typeId != context.Internal?.ContentTypeID)
        {
            context.ProblemIfNone("InvalidOperation", $"The provided content type '{context.Public.ContentType}' does not match the existing content type '{contentTypeMapper.MapToPublic(context.Internal.ContentTypeID)}'. Changing the content type on an existing content item is not supported.", 400);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null in three cases. A blank locale returns null without an error. An unparsable
    /// locale adds a model error at "locale". A culture with no language branch in the CMS raises a
    /// 400 problem. So a locale must exist as a language branch before content can use it.
    /// </summary>
    internal CultureInfo? MapLocaleToInternal(OperationContext context, string publicLocale)
    {
        if (String.IsNullOrWhiteSpace(publicLocale)) { return null; }
        if (!CultureInfoExtensions.TryGet(publicLocale, out CultureInfo? culture))
        {
            context.AddModelError($"The locale '{publicLocale}' is not a valid culture identifier.", "locale");
            return null;
        }

        var language = languageBranchRepository.Load(culture);
        if (language == null)
        {
            context.ProblemIfNone("InvalidOperation", $"The locale '{publicLocale}' does not exist, locales have to be created before they can be used to create content.", 400);
            return null;
        }

        return culture;
    }

    /// <summary>
    /// Non-language specific properties need to be changed through the primary language
    /// </summary>
    private bool ValidateNonLanguageSpecificProperty(ContentVersionMappingContext context, Contracts.V1.Content.PropertyData publicValue, PropertyData internalProperty, string masterLanguage, string propertyKey)
    {
        // Blocks are checked recursively. Inside a block, only children that are
        // non-language-specific or are themselves blocks are compared. Unknown child keys are
        // ignored here.
        if (internalProperty is IPropertyBlock block)
        {
            if (publicValue.Value is ContentData contentData)
            {
                foreach (var prop in contentData.Properties)
                {
                    PropertyData? childInternalProperty = block.Property[prop.Key];
                    if (childInternalProperty != null)
                    {
                        if (!childInternalProperty.IsLanguageSpecific || childInternalProperty is IPropertyBlock)
                        {
                            // The key grows with each level of nesting. For example, "hero" plus
                            // child "title" gives "hero.value.properties.title".
                            if (!ValidateNonLanguageSpecificProperty(context, prop.Value, childInternalProperty, masterLanguage, $"{propertyKey}.value.properties.{childInternalProperty.Name}"))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // check that the underlying value still is the same
            if (!PropertyComparer.IsEqual(publicValue.Value, this.propertyDataMapper.MapToPublic(internalProperty, context.Public.Locale, false)))
            {
                context.AddModelError($"Non-localizable property must be changed through primary locale '{masterLanguage}'.", $"properties.{propertyKey}");
                return false;
            }

        }
        return true;
    }

    private void MapPropertyToInternal(ContentVersionMappingContext context, KeyValuePair<string, Contracts.V1.Content.PropertyData> property, PropertyData internalProperty, IContent internalContent)
    {
        // Non-master languages cannot write shared values, so this guard repeats that rule for
        // every caller; a block passes, so that its language-specific children can be written.
        if (!internalContent.IsMasterLanguage() && !internalProperty.IsLanguageSpecific && internalProperty is not IPropertyBlock)
        {
            return;
        }

        // Errors from the property mapper are reported under the path "properties.<key>.value".
        var propertyMappingContext = new PropertyMappingContext(
            context.GetMemberPath("properties." + property.Key + ".value"),
            context.Public.Locale,
            context.SkipValidation,
            internalProperty,
            this.propertyDataMapper,
            false
            );
        try
        {
            this.propertyDataMapper.MapToInternal(
                property.Value.Value,
                internalProperty,
                propertyMappingContext);

            // In variation versions, the property is marked modified even if the value did not
            // change. This keeps it recorded as a deliberate change.
            if (context.Public.IsPatchVersion())
            {
                internalProperty.IsModified = true;
            }
        }
        catch (InvalidModelException ex)
        {
            foreach (ErrorDetail error in ex.Errors)
            {
                context.AddError(error);
            }

            context.ProblemIfNone("InvalidModel", null, 400);
        }
        catch (Exception ex)
        {
            context.AddModelError(ex.Message, propertyMappingContext.Key);
        }
    }

    public static VersionStatus MapToInternal(Contracts.V1.Content.VersionStatus publicStatus)
    {
        // Matching uses the lower-cased enum name. For example, InReview becomes "inreview" and
        // maps to AwaitingApproval. Unmatched names produce (VersionStatus)(-1).
        return publicStatus.ToString().ToLowerInvariant() switch
        {
            "draft" => VersionStatus.CheckedOut,
            "ready" => VersionStatus.CheckedIn,
            "published" => VersionStatus.Published,
            "scheduled" => VersionStatus.DelayedPublish,
            "rejected" => VersionStatus.Rejected,
            "inreview" => VersionStatus.AwaitingApproval,
            "previouslypublished" => VersionStatus.PreviouslyPublished,
            _ => (VersionStatus)(-1)
        };
    }

    public static string? MapToPublic(ContentReference contentLink)
    {
        // Versions are identified publicly by the work ID as an invariant-culture string. For
        // example, WorkID 42 gives "42". A null link or a work ID of zero or less gives null.
        if (contentLink == null || contentLink.WorkID <= 0) { return null; }
        return contentLink.WorkID.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Internal statuses not listed here map to the default value of the public enum.
    /// </summary>
    public static Contracts.V1.Content.VersionStatus MapToPublic(VersionStatus internalStatus) => internalStatus switch
    {
        VersionStatus.CheckedOut => Contracts.V1.Content.VersionStatus.Draft,
        VersionStatus.Rejected => Contracts.V1.Content.VersionStatus.Rejected,
        VersionStatus.Published => Contracts.V1.Content.VersionStatus.Published,
        VersionStatus.PreviouslyPublished => Contracts.V1.Content.VersionStatus.PreviouslyPublished,
        VersionStatus.DelayedPublish => Contracts.V1.Content.VersionStatus.Scheduled,
        VersionStatus.AwaitingApproval => Contracts.V1.Content.VersionStatus.InReview,
        VersionStatus.CheckedIn => Contracts.V1.Content.VersionStatus.Ready,
        _ => default,
    };

    private static Uri? GetMediaBlobId(Uri container, string key)
    {
        // The key must be a single file name. "." and "..", and any key with a forward or back
        // slash, are rejected before a URI is built.
        if (key == "." || key == ".." || key.IndexOfAny(new[] { '/', '\\' }) >= 0) { return null; }
        // For example, a container path "/abc" gives the prefix "/abc/", and the key "photo.jpg"
        // resolves to the blob path "/abc/photo.jpg".
        string prefix = container.AbsolutePath + "/";
        var blobId = new Uri(container, prefix + key);
        // The resolved URI is checked again, because URI resolution can normalise the path. It
        // must still start with the prefix and have no further slash after it.
        if (!blobId.AbsolutePath.StartsWith(prefix, StringComparison.Ordinal) || blobId.AbsolutePath.IndexOf('/', prefix.Length) >= 0) { return null; }
        return blobId;
    }

    private static string FormatSimpleRoute(string? externalUrl)
    {
        // ~/sample-page => sample-page
        if (string.IsNullOrEmpty(externalUrl)) { return string.Empty; }
        // Only the leading "~/" is removed. Any other value, including an absolute URL, is
        // returned unchanged.
        if (externalUrl.StartsWith("~/", StringComparison.Ordinal)) { return externalUrl.Substring(2); }
        return externalUrl;
    }
}
