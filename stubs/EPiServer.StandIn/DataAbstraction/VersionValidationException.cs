/*
 * Stand-in for the CMS framework: a content type change was refused as breaking; Value is the
 * content type.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAbstraction;

public class VersionValidationException : ValidationException
{
    public VersionValidationException(string message, ContentType contentType)
        : base(message, null, contentType)
    {
    }
}
