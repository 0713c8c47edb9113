/*
 * Stand-in for the CMS framework: thrown when a blob's data does not exist.
 */
namespace EPiServer.Framework.Blobs;

public class BlobNotFoundException : Exception
{
    public BlobNotFoundException(Uri id)
        : base($"The blob '{id}' does not exist.")
    {
    }
}
