/*
 * Base class for every property converter; it bridges the untyped IPropertyConverter calls to
 * typed conversions. The untyped ToPublic reads the property through GetInternalValue and converts
 * the result. The untyped ToInternal first checks the incoming object's type with CastAndValidate,
 * converts it, then writes it back through SetInternalValue. Subclasses supply the two typed
 * conversions and override the get and set hooks when the value is not held in PropertyData.Value.
 */
using EPiServer.Core;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;


/// <summary>
/// Defines a handling for mapping a CMS property to public type CMS property
/// </summary>
internal abstract class PropertyConverter<TPropertyData, TInternalType, TPublicType> : IPropertyConverter<TPropertyData, TInternalType, TPublicType>
    where TPropertyData : PropertyData
{
    public abstract TPublicType ToPublic(TInternalType internalValue, PropertyMappingContext mappingContext);

    public abstract TInternalType ToInternal(TPublicType publicValue, PropertyMappingContext mappingContext);

    /// <summary>
    /// Gets the value from the given property data (similar to <see cref="PropertyData.Value"/>)
    /// </summary>
    public virtual TInternalType GetInternalValue(TPropertyData propertyData, PropertyMappingContext context) => (TInternalType)propertyData.Value;

    /// <summary>
    /// Sets the value on the given property data (similar to <see cref="PropertyData.Value"/>)
    /// </summary>
    public virtual void SetInternalValue(TPropertyData propertyData, TInternalType internalValue)
    {
        propertyData.Value = internalValue;
    }

    protected TPublicType CastAndValidate(PropertyMappingContext context, object value) => CastAndValidate<TPublicType>(context, value);
    /// <summary>
    /// A type pattern never matches null, so a null value always fails here and the message shows
    /// an empty actual type. For example, an int expected and a string given reports 'System.Int32'
    /// and 'System.String'.
    /// </summary>
    protected T CastAndValidate<T>(PropertyMappingContext context, object value)
    {
        if (value is T val)
        {
            return val;
        }

        throw new InvalidModelException($"Property '{context.Key}' is expected to be type '{typeof(T)}' but was '{value?.GetType()}'", key: context.Key);
    }

    /// <summary>
    /// Used when reading a whole property: the property is cast to the concrete property type, its
    /// value is extracted, then converted.
    /// </summary>
    object IPropertyConverter.ToPublic(PropertyData internalValue, PropertyMappingContext mappingContext)
    {
        var val = GetInternalValue((TPropertyData)internalValue, mappingContext);

        return ToPublic(val, mappingContext);
    }

    void IPropertyConverter.ToInternal(object publicValue, PropertyData property, PropertyMappingContext mappingContext)
    {
        // The public value is type-checked before conversion, so a wrong-typed input surfaces as
        // InvalidModelException carrying the property key rather than as a cast failure.
        var v = ToInternal(CastAndValidate(mappingContext, publicValue), mappingContext);

        SetInternalValue((TPropertyData)property, v);
    }

    /// <summary>
    /// Unlike the property-based overloads, this overload and the next cast directly, so a
    /// mismatched value raises InvalidCastException instead of InvalidModelException.
    /// </summary>
    object IPropertyConverter.ToPublic(object internalValue, PropertyMappingContext mappingContext)
        => ToPublic((TInternalType)internalValue, mappingContext);

    object IPropertyConverter.ToInternal(object publicValue, PropertyMappingContext mappingContext)
        => ToInternal((TPublicType)publicValue, mappingContext);

    /// <summary>
    /// Gets a value indicating if this is a value converter or not.
    /// </summary>
    public virtual bool IsValueConverter { get; } = true;
}
