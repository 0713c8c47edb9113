/*
 * Whether a property is shown in the editing interface; the default value is the visible mode.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<PropertyDisplayMode>))]
public enum PropertyDisplayMode
{
    Default = 0,
    Hidden,
}
