/*
 * Supplies one shared JsonSerializerOptions instance for content serialization. It is built on the
 * first read of Options, configured by ConfigureForCoreModels and then made read-only.
 */
using System.Text.Json;

using Dalnonix.Cms.Service.V1.Json;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Provides centralized JSON serialization options for CMS content serialization.
/// </summary>
/// <remarks>
/// This class maintains a shared, read-only instance of <see cref="JsonSerializerOptions"/>
/// configured via <see cref="CoreJsonSerializerOptionsExtensions.ConfigureForCoreModels"/>.
/// The options instance is lazily initialized on first access and remains immutable.
/// </remarks>
internal static class ContentSerialization
{
    private static JsonSerializerOptions? _options;

    public static JsonSerializerOptions Options
    {
        get
        {
            if (_options is null)
            {
                var options = new JsonSerializerOptions();
                options.ConfigureForCoreModels();
                // After MakeReadOnly, callers sharing the instance cannot change its settings, so
                // all configuration must happen before this call.
                options.MakeReadOnly();
                _options = options;
            }
            return _options;
        }
    }
}
