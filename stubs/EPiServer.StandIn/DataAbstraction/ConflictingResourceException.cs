/*
 * Stand-in for the CMS framework: thrown by a store when a save would clash with an existing
 * item; Member names the clashing field (such as "Name", "LanguageID" or "URLSegment").
 */
namespace EPiServer.DataAbstraction;

public class ConflictingResourceException : Exception
{
    public ConflictingResourceException(string message, string? member = null)
        : base(message)
    {
        Member = member;
    }

    public string? Member { get; }
}
