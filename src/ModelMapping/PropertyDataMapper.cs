/*
 * Converts single property values between the internal and public models and hands the
 * type-specific work to a converter chosen by PropertyConverterResolver. Each mapping passes a
 * PropertyMappingContext that carries this mapper, so converters can map nested values back
 * through it.
 */
using EPiServer.Core;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
using Dalnonix.Cms.Service.V1.Problems;
using System;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class PropertyDataMapper
{
    private readonly PropertyConverterResolver _propertyConverterResolver;

    public PropertyDataMapper(PropertyConverterResolver propertyConverterResolver)
    {
        _propertyConverterResolver = propertyConverterResolver;
    }

    public object? MapToPublic(PropertyData property, string currentLanguage, bool isArrayItem = false)
    {
        // Array items skip the IsNull check, so an item with a non-null Value is still converted.
        if (property.Value is null || (!isArrayItem && property.IsNull))
        {
            return default;
        }

        IPropertyConverter propertyConverter = Resolve(property);

        var context = new PropertyMappingContext(
                        Key: $"properties.{property.Name}",
                        CurrentLanguage: currentLanguage,
                        SkipValidation: SkipValidation.All,
                        CurrentProperty: property,
                        PropertyDataMapper: this,
                        IsArrayItem: isArrayItem);

        return propertyConverter.ToPublic(property, context);
    }

    public void MapToInternal(object? publicValue, PropertyData internalProperty, PropertyMappingContext context)
    {
        // A null public value clears the property instead of converting it.
        if (publicValue is null)
        {
            ClearProperty(internalProperty);
            return;
        }

        try
        {
            var propertyConverter = Resolve(internalProperty);
            propertyConverter.ToInternal(publicValue, internalProperty, context);
        }
        catch (Exception x) when (x is not InvalidModelException)
        {
            throw new InvalidModelException(x.Message, context.Key, x);
        }
    }

    public IPropertyConverter ResolveValueConverter(Type valueType)
    {
        return _propertyConverterResolver.ResolveValueConverter(valueType);
    }

    public IPropertyConverter Resolve(PropertyData property) => _propertyConverterResolver.Resolve(property);

    public void ClearProperty(PropertyData property)
    {
        property.Clear();
        // Marking it modified makes the cleared value count as a change.
        property.IsModified = true;
    }
}
