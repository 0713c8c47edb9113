/*
 * The URL scheme an application host prefers.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<UrlScheme>))]
public enum UrlScheme
{
    Http,
    Https,
}
