/*
 * Holds mapping state for one content type on top of the base public/internal pair: the
 * availability setting built when writing, the other types in the same batch for cross-references,
 * and the property settings maps.
 */
namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

using EPiServer.DataAbstraction;
using EPiServer.Security;
using System.Collections.Generic;
using PublicModels = Dalnonix.Cms.Contracts.V1.Content;

internal sealed class ContentTypeMappingContext : MappingContext<PublicModels.ContentType, ContentType>
{
    public AvailableSetting? InternalAvailability { get; set; }

    public List<ContentTypeMap> CurrentBatch { get; init; } = new();

    public List<PropertySettingsMap> InternalSettings { get; } = new();

    public ContentTypeMappingContext(OperationContext outerContext)
        : base(outerContext, string.Empty)
    {
    }
}
