/*
 * The data type of a content type property or of its array items. Value 0 means no type, so no
 * real type is the default.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<PropertyDataType>))]
public enum PropertyDataType
{
    None = 0,
    String,
    DateTime,
    Boolean,
    Integer,
    Float,
    ContentReference,
    Content,
    Url,
    Link,
    RichText,
    Json,
    Component,
    Array,
}
