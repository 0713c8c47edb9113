/*
 * Stand-in for the CMS framework: lists the content type bases of the stand-in, each once.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public sealed class ContentTypeBaseProvider : IContentTypeBaseProvider
{
    public IEnumerable<ContentTypeBase> ContentTypeBases { get; } =
    [
        ContentTypeBase.Page,
        ContentTypeBase.Block,
        ContentTypeBase.Media,
        ContentTypeBase.Image,
        ContentTypeBase.Video,
        ContentTypeBase.Folder,
        ContentTypeBase.Experience,
        ContentTypeBase.Section,
    ];
}
