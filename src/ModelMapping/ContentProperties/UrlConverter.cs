/*
 * Converts link properties between the CMS Url type and a public Uri. Content links that
 * ContentLinkMapper recognizes are rewritten, and any other address passes through as it is.
 */
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;
namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class UrlConverter : PropertyConverter<PropertyUrl, EPiServer.Url, Uri>
{
    private readonly ContentLinkMapper _contentLinkMapper;
    public UrlConverter(ContentLinkMapper contentLinkMapper) => _contentLinkMapper = contentLinkMapper;

    public override EPiServer.Url GetInternalValue(PropertyUrl propertyData, PropertyMappingContext context) => propertyData.Url;

    public override void SetInternalValue(PropertyUrl propertyData, EPiServer.Url? internalValue) => propertyData.Url = internalValue;

    public override EPiServer.Url? ToInternal(Uri publicValue, PropertyMappingContext mappingContext)
    {
        // Mapping to internal uses the static mapper on the Uri's string form. An address it does
        // not recognize is wrapped unchanged.
        if (ContentLinkMapper.TryMapToInternal(publicValue.ToString(), out var formattedURI))
        {
            return new EPiServer.Url(formattedURI);
        }
        return new EPiServer.Url(publicValue);
    }

    public override Uri? ToPublic(EPiServer.Url? internalProperty, PropertyMappingContext mappingContext)
    {
        // An empty link field has no Url and publishes as null.
        if (internalProperty is null)
        {
            return null;
        }
        if (_contentLinkMapper.TryMapToExternal(internalProperty.ToString(), out var externalURI))
        {
            // RelativeOrAbsolute is used because the mapped address need not be absolute.
            return new Uri(externalURI, UriKind.RelativeOrAbsolute);
        }
        return internalProperty.Uri;
    }
}
