/*
 * Builds the save options for content type writes: minor version changes in either direction are
 * allowed, the version increments automatically, and ignoring data-loss warnings turns off
 * semantic version validation.
 */
using EPiServer.DataAbstraction;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes
{
    internal static class ContentTypeSaveOptionsFactory
    {
        public static ContentTypeSaveOptions CreateOptions(bool ignoreDataLossWarnings = false, bool skipModificationCheck = false) => new()
        {
            EnableSemanticVersionValidation = !ignoreDataLossWarnings,
            AllowedUpgrades = VersionComponent.Minor,
            AllowedDowngrades = VersionComponent.Minor,
            AutoIncrementVersion = true,
            SkipModificationCheck = skipModificationCheck
        };
    }
}
