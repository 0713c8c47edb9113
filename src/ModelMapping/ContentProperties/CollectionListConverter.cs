/*
 * Maps list-valued properties item by item. ToInternal finds the element type from the property's
 * declared value type and, when one is found, converts each public entry into a new typed List
 * with per-item error keys. ToPublic converts each stored item and builds a List whose element
 * type comes from the first converted value. ResolveValueConverter chooses the per-item
 * conversion: a registered value converter for the type, or else a throwaway item property built
 * from the property definition and run through the full property mapper.
 */
using System.Collections;
using EPiServer.Construction;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;
using ContentData = Dalnonix.Cms.Contracts.V1.Content.ContentData;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    internal class CollectionListConverter(IPropertyDefinitionRepository propertyDefinitionRepository, IPropertyDataFactory propertyDataFactory) : PropertyConverter<PropertyCollection, IList, IList>
    {
        private readonly IPropertyDefinitionRepository _propertyDefinitionRepository = propertyDefinitionRepository;
        private readonly IPropertyDataFactory _propertyDataFactory = propertyDataFactory;

        public override bool IsValueConverter => false;

        public override IList GetInternalValue(PropertyCollection propertyData, PropertyMappingContext context)
        {
            return propertyData.ListValues;
        }

        public override IList ToInternal(IList list, PropertyMappingContext context)
        {
            var itemType = GetGenericCollectionType(context.CurrentProperty.PropertyValueType);
            if (itemType == null)
            {
                // With no IList<T> found in the declared type, the public list is returned as is,
                // with no per-item conversion and no null-entry check.
                return list;
            }

            return MapToInternalList(context, itemType, list);
        }

        public override IList ToPublic(IList listValues, PropertyMappingContext mappingContext)
        {
            // IsArrayItem travels into the per-item converters, and from there into MapToPublic
            // and the visibility filter of nested blocks.
            mappingContext = mappingContext with { IsArrayItem = true };
            if (listValues.Count == 0)
            {
                return new List<object>();
            }

            // An empty list gives an empty list. Otherwise the converter is resolved once from the
            // runtime type of the first item and then applied to every item.
            var valueConverter = ResolveValueConverter(listValues[0].GetType(), true, mappingContext);
            var values = listValues.OfType<object>()
                .Select(o => valueConverter(o, mappingContext))
                .ToArray();
            var type = values.First().GetType();
            // Special handling for content data, list must be of IList<ContentData> since we don't know all possible sub types
            var itemType = type.IsAssignableTo(typeof(ContentData)) ? typeof(ContentData) : type;
            // For example, converted ints give a List<int>, and a converted block whose type
            // derives from ContentData gives a List<ContentData>.
            var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) as IList;
            foreach (var value in values)
            {
                list.Add(value);
            }
            return list;
        }

        /// <summary>
        /// Walks the type, then each base class, and returns T for the first type that is a closed
        /// IList&lt;T&gt;; for example, IList&lt;string&gt; gives string. Implemented interfaces
        /// are not inspected, and null means no match.
        /// </summary>
        private static Type? GetGenericCollectionType(Type listType)
        {
            while (listType != null)
            {
                if (listType.IsGenericType && (listType.GetGenericTypeDefinition() == typeof(IList<>)))
                    return listType.GetGenericArguments().First();

                listType = listType.BaseType;
            }

            return null;
        }

        private IList MapToInternalList(PropertyMappingContext context, Type itemType, object publicValue)
        {
            var valueConverter = ResolveValueConverter(itemType, false, context);
            var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) as IList;
            var publicList = CastAndValidate<IList>(context, publicValue);

            for (var i = 0; i < publicList.Count; i++)
            {
                // Each item gets an indexed key, such as 'links[2]' for key 'links', so a null
                // third entry is reported at 'links[2]'.
                var itemContext = context with { Key = $"{context.Key}[{i}]" };
                var entry = publicList[i] ?? throw new InvalidModelException("Null entries are not allowed in list properties", itemContext.Key);
                list.Add(valueConverter(entry, itemContext));
            }

            return list;
        }

        private Func<object, PropertyMappingContext, object?> ResolveValueConverter(Type type, bool toPublic, PropertyMappingContext mappingContext)
        {
            var valueConverter = new Func<object, PropertyMappingContext, object?>((instance, context) => instance);
            // We need to create an item of the same type to convert and use that to perform the conversion
            var converter = mappingContext.PropertyDataMapper.ResolveValueConverter(type);
            if (converter != null)
            {
                valueConverter = toPublic ? converter.ToPublic : converter.ToInternal;
            }
            else
            {
                // Without a registered converter, the current property's definition is loaded once
                // and shared by every item conversion below.
                var definition = _propertyDefinitionRepository.Load(mappingContext.CurrentProperty.PropertyDefinitionID);
                if (toPublic)
                {
                    valueConverter = (instance, context) =>
                    {
                        // Each item gets a fresh item property from the definition, with its Value
                        // set to the stored item. The full mapper then produces the public form,
                        // using the outer context's language and IsArrayItem.
                        var item = _propertyDataFactory.CreateItemProperty(definition);
                        item.Value = instance;
                        return mappingContext.PropertyDataMapper.MapToPublic(item, mappingContext.CurrentLanguage, mappingContext.IsArrayItem);
                    };
                }
                else
                {
                    valueConverter = (instance, context) =>
                    {
                        // Inbound, the public item is mapped into a fresh item property, which
                        // becomes CurrentProperty while the per-item key is kept. That property's
                        // resulting Value is the converted item.
                        var item = _propertyDataFactory.CreateItemProperty(definition);
                        mappingContext.PropertyDataMapper.MapToInternal(instance, item, context with { CurrentProperty = item });
                        return item.Value;
                    };
                }
            }
            return valueConverter;
        }
    }
}
