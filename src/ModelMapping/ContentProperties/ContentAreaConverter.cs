/*
 * Maps a content area to a list of public content components and back, handing every item to
 * ContentAreaItemConverter. Inbound, a new area comes from ContentAreaFactory and each item's
 * errors are keyed by its index.
 */
namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    using EPiServer.Core;
    using EPiServer.SpecializedProperties;
    using Dalnonix.Cms.Contracts.V1.Content;

    internal class ContentAreaConverter(ContentAreaItemConverter contentAreaItemConverter) : PropertyConverter<PropertyContentArea, ContentArea, IList<ContentComponent>>
    {
        private readonly ContentAreaItemConverter _contentAreaItemConverter = contentAreaItemConverter;

        /// <summary>
        /// Creates the empty area that ToInternal fills. It is internal and settable, so a
        /// different construction can be supplied.
        /// </summary>
        internal Func<ContentArea> ContentAreaFactory { get; set; } = () => new ContentArea();

        public override bool IsValueConverter => false;

        public override ContentArea GetInternalValue(PropertyContentArea propertyData, PropertyMappingContext context)
        {
            return propertyData.ContentArea;
        }

        public override void SetInternalValue(PropertyContentArea propertyData, ContentArea internalValue)
        {
            propertyData.ContentArea = internalValue;
        }

        public override ContentArea ToInternal(IList<ContentComponent> publicValue, PropertyMappingContext context)
        {
            var contentArea = ContentAreaFactory();

            // Keys become 'main[0]', 'main[1]' and so on for key 'main'. Items are added in public
            // order, and the first invalid item throws before later ones are converted.
            for (var i = 0; i < publicValue.Count; i++)
            {
                contentArea.Items.Add(_contentAreaItemConverter.ToInternal(publicValue[i], context with { Key = $"{context.Key}[{i}]" }));
            }

            return contentArea;
        }

        public override IList<ContentComponent> ToPublic(ContentArea contentArea, PropertyMappingContext mappingContext)
        {
            // Outbound items are converted with the unchanged context and keep the area's order.
            return new List<ContentComponent>(contentArea.Items.Select(i => _contentAreaItemConverter.ToPublic(i, mappingContext)));
        }
    }
}
