/*
 * The role of a host name of an application.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<ApplicationHostType>))]
public enum ApplicationHostType
{
    Default,
    Primary,
    Preview,
    RedirectPermanent,
    RedirectTemporary,
    Edit,
    Media,
}
