/*
 * Stand-in for the CMS framework: a media content item.
 */
namespace EPiServer.Core;

public interface IMediaData : IContentMedia
{
}
