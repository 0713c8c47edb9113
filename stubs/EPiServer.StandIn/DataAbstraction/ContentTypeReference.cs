/*
 * Stand-in for the CMS framework: refers to a content type by GUID (and the name it had).
 */
namespace EPiServer.DataAbstraction;

public class ContentTypeReference
{
    public ContentTypeReference(Guid guid)
    {
        GUID = guid;
    }

    public Guid GUID { get; }

    public string Name { get; init; } = string.Empty;
}
