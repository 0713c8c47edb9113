/*
 * Stand-in for the CMS framework: creates a new, unsaved block of a block (or section) content
 * type, holding one empty property per property definition of the type.
 */
using EPiServer.Construction;
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

public class BlockPropertyFactory(IContentTypeRepository contentTypeRepository, IPropertyDataFactory propertyDataFactory) : IBlockPropertyFactory
{
    public BlockData Create(Guid contentTypeGuid)
    {
        var contentType = contentTypeRepository.Load(contentTypeGuid)
            ?? throw new ArgumentException($"No content type with GUID '{contentTypeGuid}' exists.", nameof(contentTypeGuid));
        BlockData block = contentType.Base == ContentTypeBase.Section ? new SectionData() : new BlockData();
        block.ContentTypeID = contentType.ID;
        foreach (var definition in contentType.PropertyDefinitions)
        {
            block.Property.Add(propertyDataFactory.CreateProperty(definition));
        }
        return block;
    }
}
