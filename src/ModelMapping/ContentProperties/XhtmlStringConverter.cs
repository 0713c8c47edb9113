/*
 * Converts rich-text properties between the CMS XhtmlString and the public RichText, rewriting
 * link addresses with ContentLinkMapper in each direction. Inbound, the HTML is tokenized and only
 * link attributes change. Outbound, the stored fragments are concatenated, with URL fragments
 * swapped for external addresses.
 */
using System.Text;
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.HtmlParsing;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class XhtmlStringConverter : PropertyConverter<PropertyXhtmlString, XhtmlString, RichText>
{
    private readonly ILinkAttributeMatch _linkAttributeMatch;
    private readonly ContentLinkMapper _contentLinkMapper;

    public XhtmlStringConverter(ILinkAttributeMatch linkAttributeMatch, ContentLinkMapper contentLinkMapper)
    {
        _linkAttributeMatch = linkAttributeMatch;
        _contentLinkMapper = contentLinkMapper;
    }

    public override XhtmlString GetInternalValue(PropertyXhtmlString propertyData, PropertyMappingContext context) => propertyData.XhtmlString;

    public override void SetInternalValue(PropertyXhtmlString propertyData, XhtmlString? internalValue) => propertyData.XhtmlString = internalValue;

    public override XhtmlString? ToInternal(RichText publicValue, PropertyMappingContext mappingContext)
    {
        using var writer = new StringWriter();
        // A null Html value is parsed as an empty string, which gives an empty XhtmlString.
        var htmlStreamReader = new HtmlStreamReader(publicValue.Html ?? string.Empty);
        foreach (var fragment in htmlStreamReader)
        {
            if (fragment is ElementFragment element)
            {
                foreach (AttributeFragment attribute in element.Attributes)
                {
                    // Only attributes that ILinkAttributeMatch accepts are touched. The value is
                    // HTML-decoded before mapping and re-encoded after, so entities such as &amp;
                    // in a query string survive the round trip.
                    if (_linkAttributeMatch.IsLinkAttribute(element, attribute) &&
                        ContentLinkMapper.TryMapToInternal(FragmentHandlerHelper.HtmlDecodeAttributeValue(attribute.UnquotedValue), out var formattedLink))
                    {
                        attribute.UnquotedValue = System.Web.HttpUtility.HtmlAttributeEncode(formattedLink);
                    }
                }
            }
            // Every fragment, changed or not, is written back in its original order, so markup the
            // mapper does not recognize is kept verbatim.
            fragment.ToWriter(writer);
        }
        return new XhtmlString(writer.ToString());
    }

    public override RichText? ToPublic(XhtmlString internalProperty, PropertyMappingContext mappingContext)
    {
        var contentString = new StringBuilder();
        foreach (IStringFragment fragment in internalProperty.Fragments)
        {
            // A URL fragment the mapper cannot translate falls through to the else branch and
            // keeps its internal format.
            if (fragment is UrlFragment link && _contentLinkMapper.TryMapToExternal(link.Url, out var urlString))
            {
                contentString.Append(urlString);
            }
            else
            {
                contentString.Append(fragment.InternalFormat);
            }
        }
        return new RichText(contentString.ToString());
    }
}
