/*
 * Stand-in for the CMS framework: how a content save treats the version. The low byte
 * (ActionMask) holds one command; the bits above it are modifiers. CheckOut is 6, so a plain
 * versioned save (modifier | 6) leaves a draft. Force publish adds 0xE00: ForceCurrentVersion,
 * SkipSetCommonDraft and BypassApproval.
 */
namespace EPiServer.DataAccess;

[Flags]
public enum SaveAction
{
    /// <summary>No command and no modifier.</summary>
    None = 0,

    /// <summary>No modifier: a new item is created, or a version saved as the command says.</summary>
    Default = 0,

    /// <summary>The version becomes ready to publish.</summary>
    CheckIn = 1,

    Publish = 2,

    /// <summary>The version is published at its StartPublish time.</summary>
    Schedule = 3,

    Reject = 4,

    /// <summary>The version goes into review; its approval starts.</summary>
    RequestApproval = 5,

    /// <summary>The version is (or stays) a draft.</summary>
    CheckOut = 6,

    ActionMask = 0xFF,

    /// <summary>The save creates a new version.</summary>
    ForceNewVersion = 0x100,

    /// <summary>The save overwrites the version it was loaded from.</summary>
    ForceCurrentVersion = 0x200,

    /// <summary>The saved draft does not become the item's common draft.</summary>
    SkipSetCommonDraft = 0x400,

    /// <summary>The command applies even where an approval sequence would otherwise be required.</summary>
    BypassApproval = 0x800,

    /// <summary>The content is not validated before it is saved.</summary>
    SkipValidation = 0x1000,

    /// <summary>References to other content are not checked or updated.</summary>
    SuppressChangeState = 0x2000,
}
