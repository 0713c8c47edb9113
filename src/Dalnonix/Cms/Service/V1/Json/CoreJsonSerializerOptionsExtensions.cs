/*
 * Applies the contract JSON conventions to serializer options: camelCase member names, member
 * names read ignoring case, and the default (reflection) type info resolver so the options can be
 * made read-only. Contract enums and types with their own wire shape carry their converters as
 * attributes, so they need nothing here.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Dalnonix.Cms.Service.V1.Json;

public static class CoreJsonSerializerOptionsExtensions
{
    public static JsonSerializerOptions ConfigureForCoreModels(this JsonSerializerOptions options)
    {
        options.TypeInfoResolver ??= new DefaultJsonTypeInfoResolver();
        options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        options.PropertyNameCaseInsensitive = true;
        return options;
    }
}
