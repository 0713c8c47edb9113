/*
 * Picks the converter for a content property, either by the property's runtime type or by its
 * internal value type, from converters registered through a three-argument generic converter
 * interface. The constructor flattens each converter into one entry per matching interface, and
 * both lookups cache their answer per requested type.
 */
using System.Collections.Concurrent;
using EPiServer.Core;
using EPiServer.Extensions.Internal;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;

internal class PropertyConverterResolver
{
    private readonly List<TypeToConverter> _propertyDataConverters = [];
    private readonly ConcurrentDictionary<Type, IPropertyConverter> _resolvedPropertyValueConverters = new();
    private readonly ConcurrentDictionary<Type, IPropertyConverter> _resolvedPropertyDataConverter = new();

    public PropertyConverterResolver(IEnumerable<IPropertyConverter> propertyConverters)
    {
        foreach (IPropertyConverter converter in propertyConverters)
        {
            // Interfaces are matched by generic name only, so every implemented interface with
            // that name and arity counts. Argument 0 is the property data type and argument 1 the
            // internal value type.
            Type[] interfaces = converter.GetType().GetInterfaces().Where(t => t.Name.Equals(typeof(IPropertyConverter<,,>).Name, StringComparison.Ordinal)).ToArray();
            foreach (Type typeDefinition in interfaces)
            {
                Type[] genericArgs = typeDefinition.GetGenericArguments();
                _propertyDataConverters.Add(new TypeToConverter(genericArgs[0], genericArgs[1], converter));
            }
        }
    }

    /// <summary>
    /// Only converters flagged as value converters whose value type equals the requested type
    /// exactly qualify. A miss caches null for that type.
    /// </summary>
    public IPropertyConverter? ResolveValueConverter(Type valueType) => _resolvedPropertyValueConverters.GetOrAdd(valueType, static (t, propData) =>
        propData.Where(x => x.Converter.IsValueConverter && x.PropertyValueType == t).OrderBy(x => TypeDistanceCalculator.GetDistance(x.PropertyValueType, t))
        .Select(x => x.Converter).FirstOrDefault(), _propertyDataConverters);

    /// <summary>
    /// An exact type match returns at once, even if assignable entries came earlier. Otherwise the
    /// assignable entry closest by TypeDistanceCalculator wins, so a subclass of PropertyString
    /// gets the PropertyString converter. With no assignable entry, First throws.
    /// </summary>
    public IPropertyConverter? Resolve(PropertyData property) => _resolvedPropertyDataConverter.GetOrAdd(property.GetType(), (t, all) =>
    {
        var list = new List<TypeToConverter>();
        foreach (var x in all)
        {
            if (t == x.PropertyDataType)
            {
                return x.Converter;
            }

            if (t.IsAssignableTo(x.PropertyDataType))
            {
                list.Add(x);
            }
        }

        return list.OrderBy(x => TypeDistanceCalculator.GetDistance(x.PropertyDataType, t))
        .Select(x => x.Converter).First();
    }, _propertyDataConverters);

    private record struct TypeToConverter(Type PropertyDataType, Type PropertyValueType, IPropertyConverter Converter);
}
