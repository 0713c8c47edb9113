/*
 * Converts link collection properties between the CMS LinkItemCollection and a public list of
 * links, mapping each item through LinkItemConverter in list order. Links are read and written
 * through the property's Links collection rather than its Value.
 */
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class LinkCollectionConverter : PropertyConverter<PropertyLinkCollection, LinkItemCollection, IList<Link>>
{
    private readonly LinkItemConverter _linkItemConverter;

    public LinkCollectionConverter(LinkItemConverter linkItemConverter)
    {
        _linkItemConverter = linkItemConverter;
    }

    public override bool IsValueConverter => false;

    public override LinkItemCollection GetInternalValue(PropertyLinkCollection propertyData, PropertyMappingContext context)
    {
        return propertyData.Links;
    }

    public override void SetInternalValue(PropertyLinkCollection propertyData, LinkItemCollection internalValue)
    {
        propertyData.Links = internalValue;
    }

    public override LinkItemCollection ToInternal(IList<Link> links, PropertyMappingContext context)
    {
        var linkItems = new LinkItemCollection();
        for (var i = 0; i < links.Count; i++)
        {
            // Each item gets a key with its index appended, so an error on the third link names,
            // for example, links[2].Url; the with expression copies the context and leaves the
            // caller's unchanged.
            linkItems.Add(_linkItemConverter.ToInternal(links[i], context with { Key = $"{context.Key}[{i}]" }));
        }

        return linkItems;
    }

    public override IList<Link> ToPublic(LinkItemCollection links, PropertyMappingContext mappingContext)
    {
        // Items are mapped in order with the caller's context unchanged; an empty collection gives
        // an empty list.
        return new List<Link>(links.Select(link => _linkItemConverter.ToPublic(link, mappingContext)));
    }
}
