/*
 * Stand-in for the CMS framework: on a media model class, the file extensions the media type
 * accepts.
 */
namespace EPiServer.Framework.DataAnnotations;

[AttributeUsage(AttributeTargets.Class)]
public class MediaDescriptorAttribute : Attribute
{
    public string[] Extensions { get; } = [];
}
