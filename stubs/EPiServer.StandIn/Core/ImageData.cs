/*
 * Stand-in for the CMS framework: an image media item.
 */
namespace EPiServer.Core;

public class ImageData : MediaData
{
}
