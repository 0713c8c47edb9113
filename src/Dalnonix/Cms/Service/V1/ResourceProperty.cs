/*
 * Reads the common resource members (Key, LastModified, Source) that the generic command contexts
 * need from contract models, which share these names but no interface.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class ResourceProperty
{
    /// <summary>
    /// The value of the named public property, or the default when the resource is null or has no
    /// such property of that type.
    /// </summary>
    public static TValue? Get<TValue>(object? resource, string name)
    {
        return resource?.GetType().GetProperty(name)?.GetValue(resource) is TValue value ? value : default;
    }

    /// <summary>
    /// Why the resource may not be changed through the API, or null when it may: system resources
    /// (source "_system") and resources defined by a model deployed to the server ("_server").
    /// </summary>
    public static string? GetRestrictedDetail(string? key, object? resource)
    {
        return Get<string>(resource, "Source") switch
        {
            "_system" => $"The key '{key}' refers to a system resource. System resources are read-only and cannot be modified or deleted.",
            "_server" => $"The key '{key}' refers to a resource added using a typed model that can only be updated by modifying this model.",
            _ => null,
        };
    }
}
