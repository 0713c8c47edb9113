/*
 * Stand-in for the CMS framework: a media item (a file) with its binary data in a blob. Media is
 * versioned but not localizable. The MIME type follows the blob's file extension.
 */
using EPiServer.ContentBindings;
using EPiServer.Core.Internal;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.StaticFiles;

namespace EPiServer.Core;

public class MediaData : ContentData, IMediaData, IVersionable, IChangeTrackable, IModifiedTrackable, IRoutable, IContentBindable, IBlueprintSettings, ISecurable
{
    private static readonly FileExtensionContentTypeProvider MimeTypes = new();
    private Blob? _binaryData;

    public Blob? BinaryData
    {
        get => _binaryData;
        set
        {
            if (!Equals(_binaryData?.ID, value?.ID))
            {
                MarkModified();
            }
            _binaryData = value;
        }
    }

    /// <summary>One container per item, named after its GUID.</summary>
    public Uri BinaryDataContainer => new($"blob://default/{ContentGuid:N}");

    public string MimeType =>
        BinaryData?.ID is { } id && MimeTypes.TryGetContentType(id.Segments[^1], out var mimeType) ? mimeType : "application/octet-stream";
}
