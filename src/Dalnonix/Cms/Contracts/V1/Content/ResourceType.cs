/*
 * The kind of resource that access rights and approval definitions are attached to. It binds
 * from a route segment such as "content" without regard to case.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<ResourceType>))]
public enum ResourceType
{
    Content,
}
