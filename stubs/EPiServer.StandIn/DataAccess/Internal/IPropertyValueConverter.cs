/*
 * Stand-in for the CMS framework: converts a property's value to and from its stored record form.
 */
using EPiServer.Core;

namespace EPiServer.DataAccess.Internal;

public interface IPropertyValueConverter
{
    void SetValue(PropertyData property, PropertyDataRecord record, PropertyValueConverterContext context);

    PropertyDataRecord GetValue(PropertyData property, PropertyValueConverterContext context);
}
