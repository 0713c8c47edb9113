/*
 * Decides whether an internal property is exposed through the public API. Metadata, merged and
 * (unless asked otherwise) null properties are rejected first, and any other property needs a
 * non-system definition on the content type, matched by name ignoring case.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;
using System;
using System.Linq;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal static class PropertyDataExtensions
{
    public static bool ShouldBePublic(this PropertyData property, ContentType contentType, IContentTypeRepository contentTypeRepository, bool includeNullValues = false)
    {
        if (property.IsMetaData)
        {
            return false;
        }

        if (property.IsMerged)
        {
            return false;
        }

        if (!includeNullValues && property.IsNull)
        {
            return false;
        }

        if (property is IPropertyBlock propertyBlock)
        {
            if (propertyBlock.Binding is not null)
            {
                return true;
            }

            var blockContentType = contentTypeRepository.Load(propertyBlock.ContentTypeID);
            // A block is public when any inner property is, checked against the block's own
            // content type with nulls allowed, so a block holding only null values can still be
            // shown.
            return propertyBlock.Property.Any(p => p.ShouldBePublic(blockContentType, contentTypeRepository, true));
        }

        PropertyDefinition? propertyDefinition = contentType.PropertyDefinitions.FirstOrDefault(pd => pd.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
        return propertyDefinition is not null && !propertyDefinition.IsSystemProperty;
    }
}
