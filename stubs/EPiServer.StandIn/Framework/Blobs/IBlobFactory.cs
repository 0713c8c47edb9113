/*
 * Stand-in for the CMS framework: gives blob handles by ID.
 */
namespace EPiServer.Framework.Blobs;

public interface IBlobFactory
{
    /// <summary>
    /// A handle to the blob, whether or not data has been written to it yet.
    /// </summary>
    Blob GetBlob(Uri id);
}
