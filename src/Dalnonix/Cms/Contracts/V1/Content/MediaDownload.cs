/*
 * The binary of a media item opened for download, with its MIME type.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public record MediaDownload(Stream Stream, string ContentType);
