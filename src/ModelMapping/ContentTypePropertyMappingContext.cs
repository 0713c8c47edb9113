/*
 * Holds the state for mapping one content type property between its public ContentTypeProperty
 * form and the internal PropertyDefinition. It keeps the owning content type mapping context so
 * that it can read that context's current batch of content type maps.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;
using System;
using System.Collections.Generic;
using ContentType = Dalnonix.Cms.Contracts.V1.Content.ContentType;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class ContentTypePropertyMappingContext : MappingContext<ContentTypeProperty, PropertyDefinition>
{
    private readonly ContentTypeMappingContext _outerContext;

    public ContentTypePropertyMappingContext(ContentTypeMappingContext outerContext, string member) : base(outerContext, member)
    {
        _outerContext = outerContext;
    }

    public required string Key { get; init; }

    public required ContentType ContentType { get; init; }

    /// <summary>
    /// The batch is read from the outer context on each access, so it always reflects what the
    /// outer context holds at that moment.
    /// </summary>
    public List<ContentTypeMap> ContentTypeBatch { get => _outerContext.CurrentBatch; }

    /// <summary>
    /// For array properties, validation paths point at the element definition. For example, Path
    /// "properties.tags" becomes "properties.tags.items"; any other type keeps the path unchanged.
    /// </summary>
    public string PropertyOrItemsPath { get => Path + (Public.Type == PropertyDataType.Array ? ".items" : ""); }
}
