/*
 * Handles list properties in two ways, depending on the list's element type. Lists of string,
 * ContentReference, DateTime, double or int go to CollectionListConverter as an IList. Any other
 * list is treated as JSON and goes to JsonStringConverter, which keeps raw JSON text.
 * IsSupportedList picks the route from the property's value type in every direction, so reading
 * and writing always agree.
 */
using System.Collections;
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

using System.Linq;
using System.Text.Json;

internal sealed class JsonListConverter : PropertyConverter<PropertyList, object?, object?>
{
    /// <summary>
    /// Element types whose lists go through CollectionListConverter instead of JSON text.
    /// </summary>
    private static readonly HashSet<Type> SupportedJsonLists = new HashSet<Type> { typeof(string), typeof(ContentReference), typeof(DateTime), typeof(double) , typeof(int) };
    
    private readonly JsonStringConverter _jsonConverter;
    private readonly CollectionListConverter _collectionListConverter;

    public JsonListConverter(JsonStringConverter jsonConverter, CollectionListConverter collectionListConverter)
    {
        _jsonConverter = jsonConverter;
        _collectionListConverter = collectionListConverter;
    }

    public override void SetInternalValue(PropertyList propertyData, object? internalValue)
    {
        if (IsSupportedList(propertyData.PropertyValueType))
        {
            // lists are stored as serialized json, but the json object values are stored in a CMSDB table.
            propertyData.Value = internalValue;
        }
        else // Un-supported lists are are stored as serialized json strings
        {
            // The value is written as its string form through the JSON converter, and a null value
            // is passed on as null.
            _jsonConverter.SetInternalValue(propertyData, internalValue?.ToString());
        }
    }

    public override object? ToInternal(object? publicValue, PropertyMappingContext context)
    {
        // CurrentProperty must be set on the context, because the route depends on its value type.
        if (IsSupportedList(context.CurrentProperty!.PropertyValueType))
        {
            return _collectionListConverter.ToInternal(CastAndValidate<IList>(context, publicValue), context);
        }
        return _jsonConverter.ToInternal(CastAndValidate<JsonElement>(context, publicValue), context);
    }

    public override object? ToPublic(object? internalValue, PropertyMappingContext context)
    {
        if (IsSupportedList(context.CurrentProperty!.PropertyValueType))
        {
             return _collectionListConverter.ToPublic(CastAndValidate<IList>(context, internalValue), context);
        }
        // JsonStringConverter.ToPublic reads the JSON from the context's current property, so the
        // empty string passed here is not used.
        return  _jsonConverter.ToPublic("", context);
    }

    private static bool IsSupportedList(Type propertyValueType)
    {
        // Finds the IEnumerable<T> that the value type implements; for example, List<int> gives
        // int, which is supported. First throws InvalidOperationException if there is none.
        var type = propertyValueType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

        return SupportedJsonLists.Contains(type.GetGenericArguments()[0]);
    }
}
