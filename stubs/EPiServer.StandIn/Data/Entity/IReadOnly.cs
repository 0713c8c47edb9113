/*
 * Stand-in for the CMS framework: an object handed out read-only, with a writable deep copy on request.
 */
namespace EPiServer.Data.Entity;

public interface IReadOnly
{
    bool IsReadOnly { get; }

    object CreateWritableClone();
}
