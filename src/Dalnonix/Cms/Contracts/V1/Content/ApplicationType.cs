/*
 * The kind of an application: a website hosted elsewhere or one running in this process.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<ApplicationType>))]
public enum ApplicationType
{
    Website,
    InProcessWebsite,
}
