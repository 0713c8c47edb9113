/*
 * Drops property definition types whose definition type is in the configured unsupported set. The
 * result is materialized, so callers enumerate a fixed array instead of the repository query.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;

namespace Dalnonix.Cms.Service.V1.Content.PropertyFormats;

internal static class PropertyFormatRepositoryExtensions
{
    public static IEnumerable<PropertyDefinitionType> ListSupported(this IPropertyDefinitionTypeRepository propertyDefinitionTypeRepository, ContentModelOptions options)
    {
        return propertyDefinitionTypeRepository.List().Where(pdt => !options.UnsupportedPropertyTypes.Contains(pdt.DefinitionType)).ToArray();
    }
}
