/*
 * Creates keys for new resources: 32 lowercase hex digits without hyphens, which fits every key
 * length rule (1..50 and 1..255 characters).
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public static class ResourceKey
{
    public static string New() => Guid.NewGuid().ToString("N");
}
