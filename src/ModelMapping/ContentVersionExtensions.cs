/*
 * Treats a content version as a patch, or variation, version whenever its Variation is non-empty.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal static class ContentVersionExtensions
{
    public static bool IsPatchVersion(this ContentVersion version)
    {
        return !string.IsNullOrEmpty(version.Variation);
    }
}
