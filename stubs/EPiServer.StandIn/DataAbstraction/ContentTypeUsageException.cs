/*
 * Stand-in for the CMS framework: thrown when a content type cannot be removed because it is used.
 */
namespace EPiServer.DataAbstraction;

public class ContentTypeUsageException : Exception
{
    public ContentTypeUsageException(ContentType contentType)
        : base($"The content type '{contentType.Name}' is in use.")
    {
        ContentType = contentType;
    }

    public ContentType? ContentType { get; }
}
