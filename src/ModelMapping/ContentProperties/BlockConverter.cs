/*
 * Maps a nested block property between the CMS block object and the public content data shape, in
 * both directions. ToInternal picks or creates the block instance, copies the binding, then sends
 * each matching public property through the shared property mapper carried in the context.
 * ToPublic loads the block's content type and emits only the properties that pass the visibility
 * check. ResolveBlockType supplies the type GUID when a block property holds no block yet.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;
using Dalnonix.Cms.Service.V1.Problems;
using ContentData = Dalnonix.Cms.Contracts.V1.Content.ContentData;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    internal class BlockConverter(
        IContentTypeRepository epiContentTypeRepository,
        IPropertyDefinitionRepository epiPropertyDefinitionRepository,
        ContentBindingMapper contentBindingMapper,
        IBlockPropertyFactory epiBlockPropertyFactory) : PropertyConverter<PropertyBlock, BlockData, ContentData>
    {
        private readonly IContentTypeRepository _epiContentTypeRepository = epiContentTypeRepository;
        private readonly IPropertyDefinitionRepository _epiPropertyDefinitionRepository = epiPropertyDefinitionRepository;
        private readonly ContentBindingMapper _contentBindingMapper = contentBindingMapper;
        private readonly IBlockPropertyFactory _epiBlockPropertyFactory = epiBlockPropertyFactory;

        /// <summary>
        /// The block comes from one of two places. A block-typed property reuses its existing
        /// block, or creates one from ResolveBlockType when none is set. Any other property uses
        /// the item type named by its loaded property definition, and fails before any public value
        /// is read if that type is missing.
        /// </summary>
        public override BlockData ToInternal(ContentData publicValue, PropertyMappingContext context)
        {
            BlockData? block = null;
            if (context.CurrentProperty is IPropertyBlock blockProperty)
            {
                block = blockProperty.Block ?? _epiBlockPropertyFactory.Create(ResolveBlockType(blockProperty, context));
            }
            else
            {
                var definition = _epiPropertyDefinitionRepository.Load(context.CurrentProperty.PropertyDefinitionID);
                if (definition.ItemTypeReference == null)
                {
                    throw new InvalidOperationException($"Block property '{context.CurrentProperty.Name}' does not specify which block type to instantiate.");
                }

                block = _epiBlockPropertyFactory.Create(definition.ItemTypeReference.GUID);
            }
            block.Binding = _contentBindingMapper.ToInternal(publicValue.Binding);

            // The loop runs over the block's own properties, so public entries that name
            // properties the block lacks are ignored. A property absent from the public map is
            // cleared unless it is merged, in which case its current value is kept.
            foreach (var property in block.Property)
            {
                if (publicValue.Properties.TryGetValue(property.Name, out var propertyValue))
                {
                    // Nested error keys read '<key>.<name>.properties.value', for example
                    // 'hero.Title.properties.value' for key 'hero'.
                    context.PropertyDataMapper.MapToInternal(propertyValue.Value, property, context with { Key = $"{context.Key}.{property.Name}.properties.value", CurrentProperty = property });
                }
                else
                {
                    if (!property.IsMerged)
                    {
                        context.PropertyDataMapper.ClearProperty(property);
                    }
                }
            }
            return block;
        }

        public override ContentData ToPublic(BlockData block, PropertyMappingContext mappingContext)
        {
            var blockType = _epiContentTypeRepository.Load(block.ContentTypeID);
            var value = new ContentData()
            {
                Binding = _contentBindingMapper.ToPublic(block.Binding)
            };
            // Only the visibility filter receives the context's IsArrayItem; each emitted property
            // is mapped with isArrayItem false, even when the block sits in a list.
            foreach (var property in block.Property.Where(p => p.ShouldBePublic(blockType, _epiContentTypeRepository, mappingContext.IsArrayItem)))
            {
                value.Properties.Add(property.Name, new Contracts.V1.Content.PropertyData
                {
                    Value = mappingContext.PropertyDataMapper.MapToPublic(property, mappingContext.CurrentLanguage, false)
                });
            }
            return value;
        }

        private Guid ResolveBlockType(IPropertyBlock blockProperty, PropertyMappingContext context)
        {
            // A ContentTypeID of 0 skips the lookup. That case, or a lookup returning null, falls
            // back to the property's ItemTypeReference GUID, and an exception is thrown when that
            // is missing too.
            var contentType = blockProperty.ContentTypeID != 0 ? _epiContentTypeRepository.Load(blockProperty.ContentTypeID) : null;

            if (contentType == null)
            {
                return (blockProperty.ItemTypeReference ?? throw new InvalidOperationException($"Block property '{context.CurrentProperty.Name}' does not specify which block type to instantiate.")).GUID;
            }

            return contentType.GUID;
        }
    }
}
