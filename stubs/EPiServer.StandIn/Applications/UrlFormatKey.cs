/*
 * Stand-in for the CMS framework: what a preview URL format applies to - any content, a content
 * base type or one content type. Keys compare by value.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Applications;

public readonly record struct UrlFormatKey
{
    private UrlFormatKey(ContentTypeBase? @base, Guid? contentTypeId)
    {
        Base = @base;
        ContentTypeId = contentTypeId;
    }

    public ContentTypeBase? Base { get; }

    public Guid? ContentTypeId { get; }

    public static UrlFormatKey Any { get; } = new(null, null);

    public static UrlFormatKey ContentTypeBase(ContentTypeBase contentTypeBase) => new(contentTypeBase, null);

    public static UrlFormatKey ContentType(ContentType contentType) => new(null, contentType.GUID);
}
