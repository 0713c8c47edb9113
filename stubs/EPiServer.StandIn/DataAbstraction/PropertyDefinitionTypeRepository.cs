/*
 * Stand-in for the CMS framework: the fixed set of property definition types, one for each
 * PropertyData class the API maps. A type's Name is the format name the API publishes for it.
 */
using EPiServer.Core;
using EPiServer.SpecializedProperties;

namespace EPiServer.DataAbstraction;

public sealed class PropertyDefinitionTypeRepository : IPropertyDefinitionTypeRepository
{
    private readonly List<PropertyDefinitionType> _types;

    public PropertyDefinitionTypeRepository()
    {
        var created = DateTime.UtcNow;
        PropertyDefinitionType Type<T>(string name, PropertyDataType dataType, string displayName) where T : PropertyData =>
            new(name, dataType, typeof(T)) { DisplayName = displayName, Created = created, CreatedBy = string.Empty, Saved = created, SavedBy = string.Empty };

        // The list is built once here and never changes, so a PropertyData class outside it gets
        // null from Load, unlike the CMS, which also lists the property types that sites register
        // for their own PropertyData classes.
        _types =
        [
            Type<PropertyBoolean>("Boolean", PropertyDataType.Boolean, "Selected/not selected"),
            Type<PropertyNumber>("Number", PropertyDataType.Number, "Integer"),
            Type<PropertyFloatNumber>("FloatNumber", PropertyDataType.FloatNumber, "Floating point number"),
            Type<PropertyDate>("Date", PropertyDataType.Date, "Date/Time"),
            Type<PropertyString>("String", PropertyDataType.String, "String (<=255)"),
            Type<PropertyLongString>("LongString", PropertyDataType.LongString, "Long string"),
            Type<PropertyXhtmlString>("XhtmlString", PropertyDataType.LongString, "XHTML string"),
            Type<PropertyUrl>("Url", PropertyDataType.LongString, "URL"),
            Type<PropertyContentAreaItem>("ContentAreaItem", PropertyDataType.LongString, "Content area item"),
            Type<PropertyLinkItem>("LinkItem", PropertyDataType.LongString, "Link item"),
            Type<PropertyContentReference>("ContentReference", PropertyDataType.ContentReference, "Content reference"),
            Type<PropertyPageReference>("PageReference", PropertyDataType.PageReference, "Page reference"),
            Type<PropertyPageType>("PageType", PropertyDataType.PageType, "Page type"),
            Type<PropertyGuid>("Guid", PropertyDataType.String, "GUID"),
            Type<PropertyJsonString>("JsonString", PropertyDataType.Json, "JSON string"),
            Type<PropertyStringList>("StringList", PropertyDataType.Json, "List of strings"),
            Type<PropertyIntegerList>("IntegerList", PropertyDataType.Json, "List of integers"),
            Type<PropertyDateList>("DateList", PropertyDataType.Json, "List of dates"),
            Type<PropertyDoubleList>("DoubleList", PropertyDataType.Json, "List of floating point numbers"),
            Type<PropertyContentReferenceList>("ContentReferenceList", PropertyDataType.Json, "List of content references"),
            Type<PropertyCategory>("Category", PropertyDataType.Category, "Categories"),
            Type<PropertyBlock>("Block", PropertyDataType.Block, "Block"),
            Type<PropertyContentArea>("ContentArea", PropertyDataType.LongString, "Content area"),
            Type<PropertyLinkCollection>("LinkCollection", PropertyDataType.LongString, "Link collection"),
            Type<PropertyDropDownList>("DropDownList", PropertyDataType.String, "Drop-down list"),
            Type<PropertyCheckBoxList>("CheckBoxList", PropertyDataType.String, "Check box list"),
        ];
    }

    public PropertyDefinitionType? Load(Type definitionType) => _types.FirstOrDefault(t => t.DefinitionType == definitionType);

    public PropertyDefinitionType? Load(PropertyDataType dataType) => _types.FirstOrDefault(t => t.DataType == dataType);

    public IEnumerable<PropertyDefinitionType> List() => _types.ToList();
}
