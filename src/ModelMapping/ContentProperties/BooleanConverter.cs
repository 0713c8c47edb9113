/*
 * Maps a true/false property to the same bool on both sides. Storage goes through GetInternalValue
 * and SetInternalValue, while the conversions in between are identity.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties
{
    internal class BooleanConverter : PropertyConverter<PropertyBoolean, bool, bool>
    {
        public override bool GetInternalValue(PropertyBoolean propertyData, PropertyMappingContext context)
        {
            // An unset nullable flag reads as false, so the public model cannot tell unset from
            // false.
            return propertyData.Boolean.GetValueOrDefault();
        }

        public override void SetInternalValue(PropertyBoolean propertyData, bool internalValue)
        {
            propertyData.Boolean = internalValue;
        }

        public override bool ToInternal(bool publicValue, PropertyMappingContext mappingContext)
        {
            return publicValue;
        }

        public override bool ToPublic(bool internalValue, PropertyMappingContext mappingContext)
        {
            return internalValue;
        }
    }
}
