/*
 * Stand-in for the CMS framework: the plain media file validator. It accepts any extension and any
 * file name without path characters, and stores files unchanged.
 */
namespace EPiServer.Core;

public sealed class MediaFileValidator : IMediaFileValidator
{
    public Stream Sanitize(string extension, Stream stream) => stream;

    public bool ValidateAllowedExtension(string extension) => extension.Length > 1 && extension[0] == '.';

    public bool ValidateAllowedFileName(string fileName) =>
        !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(['/', '\\']) < 0 && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
}
