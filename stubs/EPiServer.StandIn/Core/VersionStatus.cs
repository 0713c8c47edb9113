/*
 * Stand-in for the CMS framework: the status of one content version.
 */
namespace EPiServer.Core;

public enum VersionStatus
{
    NotCreated = 0,
    Rejected = 1,
    CheckedOut = 2,
    CheckedIn = 3,
    Published = 4,
    PreviouslyPublished = 5,
    DelayedPublish = 6,
    AwaitingApproval = 7,
}
