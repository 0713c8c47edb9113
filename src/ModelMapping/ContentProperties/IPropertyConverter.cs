/*
 * Converts content property values between CMS PropertyData and public values, either per property
 * or as bare values. The generic form adds typed overloads.
 */
using EPiServer.Core;
using EPiServer.Framework.Blobs;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal interface IPropertyConverter
{
    object? ToPublic(PropertyData internalValue, PropertyMappingContext mappingContext);
    void ToInternal(object? publicValue, PropertyData property, PropertyMappingContext mappingContext);
    object? ToPublic(object? internalValue, PropertyMappingContext mappingContext);
    object? ToInternal(object? publicValue, PropertyMappingContext mappingContext);

    bool IsValueConverter { get; }
}

internal interface IPropertyConverter<TPropertyData, TInternalType, TPublicType> : IPropertyConverter
    where TPropertyData : PropertyData
{
    /// <summary>
    /// new hides the object-typed overloads with typed ones, so implementations supply both forms.
    /// </summary>
    new TPublicType? ToPublic(TInternalType internalValue, PropertyMappingContext mappingContext);
    new TInternalType? ToInternal(TPublicType? publicValue, PropertyMappingContext mappingContext);
}
