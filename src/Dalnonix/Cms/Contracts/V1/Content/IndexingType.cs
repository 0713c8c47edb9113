/*
 * How a content type property is indexed. The names equal those of the CMS's own indexing type,
 * because the outward mapping parses the internal name.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<IndexingType>))]
public enum IndexingType
{
    Default = 0,
    Disabled,
    Queryable,
    Searchable,
}
