/*
 * Stand-in for the CMS framework: how the content type store checks a save. With semantic version
 * validation on, a change that may lose data (a removed property, or one whose type or kind
 * changed) is refused; the version settings are accepted and have no effect here.
 */
namespace EPiServer.DataAbstraction;

public class ContentTypeSaveOptions
{
    public bool EnableSemanticVersionValidation { get; set; }

    public VersionComponent AllowedUpgrades { get; set; }

    public VersionComponent AllowedDowngrades { get; set; }

    public bool AutoIncrementVersion { get; set; }

    public bool SkipModificationCheck { get; set; }
}
