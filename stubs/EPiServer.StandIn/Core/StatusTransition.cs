/*
 * Stand-in for the CMS framework: what a save would do to a version's status.
 */
namespace EPiServer.Core;

public class StatusTransition
{
    public StatusTransition(VersionStatus currentStatus, VersionStatus nextStatus, bool createNewVersion)
    {
        CurrentStatus = currentStatus;
        NextStatus = nextStatus;
        CreateNewVersion = createNewVersion;
    }

    /// <summary>NotCreated for an item that is not stored yet.</summary>
    public VersionStatus CurrentStatus { get; }

    public VersionStatus NextStatus { get; }

    public bool CreateNewVersion { get; }
}
