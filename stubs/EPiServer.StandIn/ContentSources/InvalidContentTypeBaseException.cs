/*
 * Stand-in for the CMS framework: thrown when a content source's base type does not match the
 * base type of the content type it uses.
 */
namespace EPiServer.ContentSources;

public class InvalidContentTypeBaseException : Exception
{
    public InvalidContentTypeBaseException(string message)
        : base(message)
    {
    }
}
