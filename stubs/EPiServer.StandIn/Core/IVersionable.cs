/*
 * Stand-in for the CMS framework: content that keeps versions with a status and publish dates.
 */
namespace EPiServer.Core;

public interface IVersionable
{
    VersionStatus Status { get; }

    /// <summary>True while the version's language branch has no published version.</summary>
    bool IsPendingPublish { get; }

    /// <summary>UTC; a scheduled version is published at this time.</summary>
    DateTime? StartPublish { get; set; }

    DateTime? StopPublish { get; set; }

    /// <summary>Non-empty for a patch version.</summary>
    string? Variation { get; set; }
}
