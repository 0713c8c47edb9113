/*
 * Stand-in for the CMS framework: a video media item.
 */
namespace EPiServer.Core;

public class VideoData : MediaData
{
}
