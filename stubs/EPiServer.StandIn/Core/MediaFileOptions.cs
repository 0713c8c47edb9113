/*
 * Stand-in for the CMS framework: options for uploaded media files.
 */
namespace EPiServer.Core;

public class MediaFileOptions
{
    /// <summary>The largest upload in bytes.</summary>
    public long? FileSizeLimit { get; set; } = 100L * 1024 * 1024;
}
