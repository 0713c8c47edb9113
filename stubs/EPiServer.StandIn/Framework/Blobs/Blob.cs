/*
 * Stand-in for the CMS framework: a handle to stored binary data, named by an absolute URI whose
 * last segment is the file name.
 */
namespace EPiServer.Framework.Blobs;

public abstract class Blob
{
    protected Blob(Uri id)
    {
        ID = id;
    }

    public Uri ID { get; }

    public abstract Task<bool> ExistsAsync(CancellationToken cancellationToken);

    public abstract Task WriteAsync(Stream stream, CancellationToken cancellationToken);

    /// <summary>
    /// Throws <see cref="BlobNotFoundException"/> when no data has been written.
    /// </summary>
    public abstract Task<Stream> OpenReadAsync(CancellationToken cancellationToken);

    /// <summary>
    /// A new unique file name with the given extension, such as ".jpg".
    /// </summary>
    public static string NewBlobIdentifierSegment(string extension) => Guid.NewGuid().ToString("N") + extension;
}
