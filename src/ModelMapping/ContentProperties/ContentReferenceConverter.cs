/*
 * Translates CMS content references to and from the public reference contract, covering plain
 * content references, page references and references that exist only as a GUID. Incoming values
 * pass Validate, which rejects locale and version. MapContentReferenceToInternal then resolves the
 * key through ContentReferenceMapper, and it either fails or, when existence checks are skipped,
 * falls back to an unresolved GUID reference. Outgoing values go through
 * MapContentReferenceToPublic, which prefers a resolved link, then the property's stored GUID,
 * then an unresolved reference's own GUID. The page-reference and unresolved-reference interface
 * members only cast and reuse these shared paths.
 */
using EPiServer.Core;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Services;
using Dalnonix.Cms.Service.V1.Problems;
using ContentReference = EPiServer.Core.ContentReference;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class ContentReferenceConverter : PropertyConverter<PropertyContentReference, ContentReference, Contracts.V1.Content.ContentReference>,
 IPropertyConverter<PropertyPageReference, PageReference, Contracts.V1.Content.ContentReference>,
 IPropertyConverter<PropertyContentReference, UnresolvedContentReference, Contracts.V1.Content.ContentReference>
{
    /// <summary>
    /// Resolves public keys to internal references and back, and is used by both mapping
    /// directions.
    /// </summary>
    private readonly ContentReferenceMapper _contentReferenceMapper;

    public ContentReferenceConverter(ContentReferenceMapper contentReferenceMapper)
    {
        _contentReferenceMapper = contentReferenceMapper;
    }

    public override ContentReference GetInternalValue(PropertyContentReference propertyData, PropertyMappingContext context)
    {
        return propertyData.ContentLink;
    }
    public override void SetInternalValue(PropertyContentReference propertyData, ContentReference internalValue)
    {
        // An unresolved reference carries no usable content link, so only its GUID is stored on
        // the property; every other reference, resolved or empty, replaces the content link.
        if (internalValue is UnresolvedContentReference u)
        {
            propertyData.GuidValue = u.ContentGuid;
        }
        else
        {
            propertyData.ContentLink = internalValue;
        }
    }

    public override ContentReference ToInternal(Contracts.V1.Content.ContentReference publicValue, PropertyMappingContext context)
    {
        // Validation runs before resolution, so a locale or version is rejected even when the key
        // itself would resolve.
        Validate(publicValue, context);

        return MapContentReferenceToInternal(publicValue, context);
    }

    /// <summary>
    /// Locale is checked before version, so a value carrying both reports the locale error; a value
    /// that passes is returned unchanged.
    /// </summary>
    public Contracts.V1.Content.ContentReference Validate(Contracts.V1.Content.ContentReference publicValue, PropertyMappingContext context)
    {
        if (publicValue.HasLocale())
        {
            throw new InvalidModelException($"It is currently not supported to specify 'Locale' for 'ContentReference' properties.", context.Key);
        }
        else if (publicValue.HasVersion())
        {
            throw new InvalidModelException($"It is currently not supported to specify 'Version' for 'ContentReference' properties.", context.Key);
        }

        return publicValue;
    }

    public override Contracts.V1.Content.ContentReference ToPublic(ContentReference contentLink, PropertyMappingContext mappingContext)
    {
        // The GUID comes from the property being mapped rather than from contentLink, and it
        // is only read when that property is a PropertyContentReference.
        Guid? contentGuid = mappingContext.CurrentProperty is PropertyContentReference p ? p.GuidValue : null;

        return MapContentReferenceToPublic(contentLink, contentGuid);
    }

    internal Contracts.V1.Content.ContentReference MapContentReferenceToPublic(ContentReference contentLink, Guid? contentGuid)
    {
        // Order of preference: a non-empty link is mapped through ContentReferenceMapper;
        // otherwise the key is built from the property's GUID, then from an unresolved reference's
        // GUID. The empty contract value is returned only when all of these are absent.
        if (!ContentReference.IsNullOrEmpty(contentLink))
        {
            return _contentReferenceMapper.MapToPublic(contentLink);
        }
        // Unresolved content is invalid, whereas missing content are valid and is mapped further down.
        if (contentGuid.HasValue)
        {
            return new Contracts.V1.Content.ContentReference(ContentKey.FormatAsKey(contentGuid.Value));
        }
        if (contentLink is UnresolvedContentReference un)
        {
            return new Contracts.V1.Content.ContentReference(ContentKey.FormatAsKey(un.ContentGuid));
        }

        return Contracts.V1.Content.ContentReference.Empty;
    }

    internal ContentReference MapContentReferenceToInternal(Contracts.V1.Content.ContentReference contentReference, PropertyMappingContext context)
    {
        // An unknown key comes back empty instead of throwing, so this method chooses the error
        // text itself.
        var internalContentReference = _contentReferenceMapper.MapToInternal(contentReference.Key);
        if (ContentReference.IsNullOrEmpty(internalContentReference))
        {
            if (!context.SkipValidation.HasFlag(SkipValidation.SkipReferenceExistenceValidation))
            {
                // The message tells an empty key apart from a key that names no existing content,
                // and it carries context.Key so the error points at the property.
                throw new InvalidModelException(contentReference.IsEmpty() ? $"The content reference does not have a value." : $"Referenced content '{contentReference}' does not exist.", context.Key);
            }

            // Webhooks might be notified for items before they are available from the underlying DB via the content loader, so if we do not have any reference here, try parse the key as a guid.
            // When validation is skipped the caller (i.e. webhook processing job) will create an unresolved content reference
            if (ContentKey.TryParseToGuid(contentReference.Key, out var contentGuid))
            {
                // This is reached only with existence checks skipped and a key that parses as a
                // GUID; a non-GUID key leaves the mapper's empty result to be returned below.
                internalContentReference = new UnresolvedContentReference(contentGuid);
            }
        }

        return internalContentReference;
    }

    public Contracts.V1.Content.ContentReference ToPublic(PageReference internalValue, PropertyMappingContext mappingContext)
    {
        // The upcast sends page references through the same ToPublic and
        // MapContentReferenceToPublic path as plain content references.
        return ToPublic((ContentReference)internalValue, mappingContext);
    }

    PageReference? IPropertyConverter<PropertyPageReference, PageReference, Contracts.V1.Content.ContentReference>.ToInternal(Contracts.V1.Content.ContentReference publicValue, PropertyMappingContext mappingContext)
    {
        // Runs the full validation and resolution, then converts the result with ToPageReference.
        return ToInternal(publicValue, mappingContext).ToPageReference();
    }

    public Contracts.V1.Content.ContentReference ToPublic(UnresolvedContentReference internalValue, PropertyMappingContext mappingContext)
    {
        return ToPublic((ContentReference)internalValue, mappingContext);
    }

    UnresolvedContentReference? IPropertyConverter<PropertyContentReference, UnresolvedContentReference, Contracts.V1.Content.ContentReference>.ToInternal(Contracts.V1.Content.ContentReference publicValue, PropertyMappingContext mappingContext)
    {
        // Reuses the general ToInternal; a result that is not an UnresolvedContentReference, such
        // as the reference of existing content, gives null.
        return ToInternal(publicValue, mappingContext) as UnresolvedContentReference;
    }
}
