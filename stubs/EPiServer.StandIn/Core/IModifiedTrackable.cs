/*
 * Stand-in for the CMS framework: content that knows whether it was changed since it was loaded.
 */
namespace EPiServer.Core;

public interface IModifiedTrackable
{
    bool IsModified { get; }
}
