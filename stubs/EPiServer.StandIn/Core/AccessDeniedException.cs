/*
 * Stand-in for the CMS framework: thrown when the current user lacks the access an operation on a
 * content item needs. ContentLink names the item checked, when there is one.
 */
using EPiServer.Security;

namespace EPiServer.Core;

public class AccessDeniedException : Exception
{
    public AccessDeniedException(string message) : base(message)
    {
    }

    public AccessDeniedException(ContentReference contentLink, AccessLevel? requiredAccessLevel = null)
        : base($"Access was denied to content {contentLink.ID}.")
    {
        ContentLink = contentLink;
        RequiredAccessLevel = requiredAccessLevel;
    }

    public ContentReference? ContentLink { get; }

    public AccessLevel? RequiredAccessLevel { get; set; }
}
