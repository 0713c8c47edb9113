/*
 * Stand-in for the CMS framework: maps each content type base to the stand-in's content class
 * and back; a class belongs to the base of its nearest listed ancestor.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction.RuntimeModel;

public sealed class ContentTypeBaseResolver : IContentTypeBaseResolver
{
    /// <summary>Most derived classes first, so a class finds its nearest base.</summary>
    private static readonly (ContentTypeBase Base, Type Type)[] Bases =
    [
        (ContentTypeBase.Image, typeof(ImageData)),
        (ContentTypeBase.Video, typeof(VideoData)),
        (ContentTypeBase.Media, typeof(MediaData)),
        (ContentTypeBase.Section, typeof(SectionData)),
        (ContentTypeBase.Block, typeof(BlockData)),
        (ContentTypeBase.Experience, typeof(ExperienceData)),
        (ContentTypeBase.Page, typeof(PageData)),
        (ContentTypeBase.Folder, typeof(ContentFolder)),
    ];

    public Type? Resolve(ContentTypeBase contentTypeBase) =>
        Bases.FirstOrDefault(b => b.Base == contentTypeBase).Type;

    public ContentTypeBase Resolve(Type modelType) =>
        Bases.FirstOrDefault(b => b.Type.IsAssignableFrom(modelType)) is { Type: not null } match ? match.Base : ContentTypeBase.Undefined;
}
