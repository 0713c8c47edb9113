/*
 * Stand-in for the CMS framework: keeps the EPiServer.Blobs namespace, which src files import but
 * take nothing from, in existence. Blob storage itself is in EPiServer.Framework.Blobs.
 */
namespace EPiServer.Blobs;

public static class BlobsNamespace
{
}
