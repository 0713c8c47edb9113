/*
 * Converts one content area entry between the CMS item and the public content component. An entry
 * is either a reference to existing content, held as a content link or a content GUID, or an
 * inline block built from a content type key and a property map. ToInternal rejects components
 * that mix the two or have neither, and both shapes share segmentation and display option
 * settings. Visitor groups are stored internally by ID and exposed publicly by name through the
 * visitor group repository. Inline block display names travel in the item's render settings under
 * a fixed attribute key.
 */
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.DataAbstraction;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;
using Dalnonix.Cms.Service.V1.Problems;
using ContentReference = EPiServer.Core.ContentReference;
using ContentType = EPiServer.DataAbstraction.ContentType;
using ContentData = Dalnonix.Cms.Contracts.V1.Content.ContentData;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    internal class ContentAreaItemConverter(
        IVisitorGroupRepository visitorGroupRepository,
        ContentTypeMapper contentTypeMapper,
        ContentBindingMapper contentBindingMapper,
        IContentTypeRepository epiContentTypeRepository,
        ContentReferenceConverter contentReferenceConverter,
        IBlockPropertyFactory epiBlockPropertyFactory) : PropertyConverter<PropertyContentAreaItem, ContentAreaItem, ContentComponent>
    {
        private readonly IVisitorGroupRepository _visitorGroupRepository = visitorGroupRepository;
        private readonly ContentTypeMapper _contentTypeMapper = contentTypeMapper;
        private readonly ContentBindingMapper _contentBindingMapper = contentBindingMapper;
        private readonly IContentTypeRepository _epiContentTypeRepository = epiContentTypeRepository;
        private readonly ContentReferenceConverter _contentReferenceConverter = contentReferenceConverter;
        private readonly IBlockPropertyFactory _epiBlockPropertyFactory = epiBlockPropertyFactory;
        /// <summary>
        /// This is the render setting key for an inline block's display name; ToInternal writes it
        /// and ToPublic reads it back.
        /// </summary>
        private static readonly string InlineBlockName = "data-inlineblockname";

        public override ContentAreaItem GetInternalValue(PropertyContentAreaItem propertyData, PropertyMappingContext context)
        {
            return propertyData.Item;
        }

        public override void SetInternalValue(PropertyContentAreaItem propertyData, ContentAreaItem internalValue)
        {
            propertyData.Item = internalValue;
        }

        public override ContentAreaItem ToInternal(ContentComponent contentComponent, PropertyMappingContext context)
        {
            var contentAreaItem = new ContentAreaItem();
            var contentGuid = default(Guid);

            // A reference takes precedence. When a reference is set, any contentType, properties
            // or displayName causes a validation error rather than being ignored.
            if (!Contracts.V1.Content.ContentReference.IsNullOrEmpty(contentComponent.Reference))
            {
                if (contentComponent.Properties.Count > 0 || !string.IsNullOrEmpty(contentComponent.ContentType))
                {
                    throw new InvalidModelException("A content component with inline content using 'contentType' and 'properties' cannot also have a 'reference' assigned.", context.Key);
                }
                if (!string.IsNullOrEmpty(contentComponent.DisplayName))
                {
                    throw new InvalidModelException("A content component with 'reference' assigned may not have the 'displayName' field assigned.", $"{context.Key}.displayName");
                }

                // Errors from validating or mapping the reference are reported under
                // '<key>.reference'.
                var referenceContext = context with { Key = context.Key + ".reference" };
                var validatedReference = _contentReferenceConverter.Validate(contentComponent.Reference!, referenceContext);
                contentAreaItem.ContentLink = _contentReferenceConverter.MapContentReferenceToInternal(validatedReference, referenceContext);
                // When the reference maps to no content link but its key parses as a GUID, the
                // item refers to content by GUID instead; otherwise ContentGuid stays Guid.Empty.
                if (ContentReference.IsNullOrEmpty(contentAreaItem.ContentLink) && ContentKey.TryParseToGuid(validatedReference.Key, out contentGuid))
                {
                    contentAreaItem.ContentGuid = contentGuid;
                }
            }
            else if (!string.IsNullOrEmpty(contentComponent.ContentType))
            {
                contentAreaItem.InlineBlock = CreateInlineBlock(contentComponent, context);
                // The item has no display name field, so the name goes into render settings under
                // InlineBlockName.
                if (!string.IsNullOrEmpty(contentComponent.DisplayName))
                {
                    contentAreaItem.RenderSettings[InlineBlockName] = contentComponent.DisplayName;
                }
            }
            // Segments, segmentation group and display option are applied on every path, including
            // for a component about to be rejected below.
            AssignAreaItemSettings(contentComponent, contentAreaItem);

            // The item must identify its content through an inline block, a content GUID or a
            // content link. For example, a component carrying only a displayOption reaches this
            // check with all three empty and is rejected.
            if (contentAreaItem.InlineBlock == null && contentAreaItem.ContentGuid == Guid.Empty && ContentReference.IsNullOrEmpty(contentAreaItem.ContentLink))
            {
                throw new InvalidModelException("A content component must have either 'reference' or 'contentType' and 'properties' set to a non null instance.", context.Key ?? ""); // No key is not something that should happen at the root, but just in case
            }

            return contentAreaItem;
        }

        private BlockData CreateInlineBlock(ContentComponent contentComponent, PropertyMappingContext context)
        {
            var blockType = LoadBlockType(contentComponent, context);
            var block = _epiBlockPropertyFactory.Create(blockType.GUID);
            // The binding and property values are assigned only when a properties map is present;
            // otherwise the block stays as the factory created it. Property error keys are nested
            // under '<key>.properties'.
            if (contentComponent.Properties != null)
            {
                block.Binding = _contentBindingMapper.ToInternal(contentComponent.Binding);
                AssignBlockData(contentComponent, context with { Key = context.Key + ".properties" }, block);
            }
            return block;
        }

        private void AssignAreaItemSettings(ContentComponent contentComponent, ContentAreaItem contentAreaItem)
        {
            // Each segment name is translated to a visitor group ID, and an empty or null segment
            // list leaves AllowedRoles untouched.
            if (contentComponent.Segments != null && contentComponent.Segments.Any())
            {
                contentAreaItem.AllowedRoles = contentComponent.Segments.Select(s => MapVisitorGroupToInternal(s)).ToArray();
            }

            if (!string.IsNullOrEmpty(contentComponent.SegmentationGroup))
            {
                contentAreaItem.ContentGroup = contentComponent.SegmentationGroup;
            }

            if (!string.IsNullOrEmpty(contentComponent.DisplayOption))
            {
                // The display option is stored under the display option attribute name, which
                // ToPublic reads back.
                contentAreaItem.RenderSettings[ContentFragment.ContentDisplayOptionAttributeName] = contentComponent.DisplayOption;
            }
        }

        private ContentType LoadBlockType(ContentComponent contentComponent, PropertyMappingContext context)
        {
            // The type is looked up by the public content type key, and an unknown key is a
            // validation error at '<key>.contentType'.
            return _epiContentTypeRepository.Load(contentComponent.ContentType) ?? throw new InvalidModelException($"Unable to find a content type '{contentComponent.ContentType}'. Please ensure that the provided content type key matches an existing content type.", context.Key + ".contentType");
        }

        private void AssignBlockData(object publicValue, PropertyMappingContext context, BlockData block)
        {
            var content = CastAndValidate<ContentData>(context, publicValue);

            // Every block property is visited. A named public value is mapped with key
            // '<key>.<name>.value', such as 'main[0].properties.Title.value', and any property not
            // named is cleared.
            foreach (var property in block.Property)
            {
                if (content.Properties.TryGetValue(property.Name, out var propertyValue))
                {
                    context.PropertyDataMapper.MapToInternal(propertyValue.Value, property, context with { Key = $"{context.Key}.{property.Name}.value", CurrentProperty = property });
                }
                else
                {
                    context.PropertyDataMapper.ClearProperty(property);
                }
            }
        }

        public override ContentComponent ToPublic(ContentAreaItem contentAreaItem, PropertyMappingContext mappingContext)
        {
            // A missing display option becomes null here and an empty string in the result, so
            // public components never carry a null display option.
            if (!contentAreaItem.RenderSettings.TryGetValue(ContentFragment.ContentDisplayOptionAttributeName, out var displayOption))
            {
                displayOption = null;
            }
            // Items without an inline block are returned as references, built from both the link
            // and the GUID that ToInternal may have set. A null AllowedRoles yields null Segments,
            // not an empty list.
            if (contentAreaItem.InlineBlock == null)
            {
                return new ContentComponent
                {
                    Reference = _contentReferenceConverter.MapContentReferenceToPublic(contentAreaItem.ContentLink, contentAreaItem.ContentGuid),
                    DisplayOption = displayOption ?? string.Empty,
                    Segments = contentAreaItem.AllowedRoles?.Select(r => MapVisitorGroupToPublic(r)).ToList()!,
                    SegmentationGroup = contentAreaItem.ContentGroup,
                };
            }
            // The public content type key comes from loading the inline block's content type by ID
            // and mapping it through ContentTypeMapper.
            var blockType = _contentTypeMapper.MapToPublic(_epiContentTypeRepository.Load(contentAreaItem.InlineBlock.ContentTypeID));
            if (!contentAreaItem.RenderSettings.TryGetValue(InlineBlockName, out var displayName))
            {
                displayName = null;
            }
            var data = new ContentData()
            {
                Binding = _contentBindingMapper.ToPublic(contentAreaItem.InlineBlock.Binding)
            };
            // Only properties holding a value are emitted, so cleared properties do not appear in
            // the public map.
            foreach (var property in contentAreaItem.InlineBlock.Property.Where(p => !p.IsNull))
            {
                data.Properties.Add(property.Name, new Contracts.V1.Content.PropertyData
                {
                    Value = mappingContext.PropertyDataMapper.MapToPublic(property, mappingContext.CurrentLanguage, false)
                });
            }
            return new ContentComponent
            {
                ContentType = blockType.Key,
                DisplayName = displayName ?? string.Empty,
                DisplayOption = displayOption ?? string.Empty,
                Properties = data.Properties,
                Segments = contentAreaItem.AllowedRoles?.Select(r => MapVisitorGroupToPublic(r)).ToList()!,
                SegmentationGroup = contentAreaItem.ContentGroup,
                Binding = data.Binding
            };
        }

        /// <summary>
        /// Stored roles that parse as GUIDs are loaded and replaced by the group name. IDs that do
        /// not parse, or that load no group, are returned unchanged.
        /// </summary>
        private string MapVisitorGroupToPublic(string visitorGroupStringId)
        {
            if (Guid.TryParse(visitorGroupStringId, out var visitorGroupId))
            {
                return _visitorGroupRepository.Load(visitorGroupId)?.Name ?? visitorGroupStringId;
            }
            return visitorGroupStringId;
        }

        private string MapVisitorGroupToInternal(string visitorGroupName)
        {
            // Names are matched case-insensitively against the full group list, and the first
            // match's ID is returned as a string. An unknown name is stored unchanged, so it reads
            // back as the same name unless it parses as the GUID of an existing group.
            return _visitorGroupRepository.List().FirstOrDefault(g => g.Name.Equals(visitorGroupName, StringComparison.OrdinalIgnoreCase))?.Id.ToString() ?? visitorGroupName;
        }
    }
}
