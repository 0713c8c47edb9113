/*
 * Stand-in for the CMS framework: content that records who created, changed and deleted it, and when.
 */
namespace EPiServer.Core;

public interface IChangeTrackable
{
    DateTime Created { get; }

    string? CreatedBy { get; }

    DateTime Saved { get; }

    string ChangedBy { get; }

    DateTime? Deleted { get; }

    string? DeletedBy { get; }
}
