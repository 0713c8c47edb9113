/*
 * Maps a category property between the CMS CategoryList and a plain list of integer category IDs.
 * A new object is built in each direction rather than handing out the stored list.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    internal class CategoryConverter : PropertyConverter<PropertyCategory, CategoryList, IList<int>>
    {
        public override bool IsValueConverter => false;

        public override CategoryList GetInternalValue(PropertyCategory propertyData, PropertyMappingContext context)
        {
            return propertyData.Category;
        }

        public override void SetInternalValue(PropertyCategory propertyData, CategoryList internalValue)
        {
            propertyData.Category = internalValue;
        }

        public override CategoryList ToInternal(IList<int> publicValue, PropertyMappingContext mappingContext)
        {
            // The IDs are handed to the CategoryList constructor as given, with no lookup against
            // existing categories in this method.
            return new CategoryList(publicValue);
        }

        public override IList<int> ToPublic(CategoryList internalValue, PropertyMappingContext mappingContext)
        {
            // ToList copies the IDs, so changes to the returned list do not reach the stored
            // CategoryList.
            return internalValue.ToList();
        }
    }
}
