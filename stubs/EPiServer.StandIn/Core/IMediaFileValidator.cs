/*
 * Stand-in for the CMS framework: checks uploaded media files before they are stored.
 */
namespace EPiServer.Core;

public interface IMediaFileValidator
{
    /// <summary>The stream to store; throws InvalidPropertyValueException to refuse the file.</summary>
    Stream Sanitize(string extension, Stream stream);

    /// <summary>Takes the dotted extension in its original case, e.g. ".PNG".</summary>
    bool ValidateAllowedExtension(string extension);

    bool ValidateAllowedFileName(string fileName);
}
