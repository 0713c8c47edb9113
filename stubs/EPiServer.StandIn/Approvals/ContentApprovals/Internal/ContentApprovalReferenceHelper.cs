/*
 * Stand-in for the CMS framework: turns a content reference into the URI that keys approval
 * definitions ("content://{id}", with "/{workId}" when the version is kept) and back.
 */
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.Approvals.ContentApprovals.Internal;

public static class ContentApprovalReferenceHelper
{
    private const string Scheme = "content";

    public static Uri GetUri(ContentReference contentLink, bool ignoreVersion)
    {
        var id = contentLink.ID.ToString(CultureInfo.InvariantCulture);
        return ignoreVersion || contentLink.WorkID == 0
            ? new Uri($"{Scheme}://{id}")
            : new Uri($"{Scheme}://{id}/{contentLink.WorkID.ToString(CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// The content reference, without version, that a URI from <see cref="GetUri"/> names; null
    /// for any other URI.
    /// </summary>
    internal static ContentReference? GetContentLink(Uri reference) =>
        reference.IsAbsoluteUri && reference.Scheme == Scheme && int.TryParse(reference.Host, NumberStyles.None, CultureInfo.InvariantCulture, out var id)
            ? new ContentReference(id)
            : null;
}
