/*
 * Stand-in for the CMS framework: builds and reads permanent-link URLs, "/link/{guid}{extension}".
 */
using System.Text.RegularExpressions;

namespace EPiServer.Web;

public static partial class PermanentLinkUtility
{
    /// <summary>The GUID of a permanent-link URL; Guid.Empty for null or any other URL.</summary>
    public static Guid GetGuid(string? url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return Guid.Empty;
        }

        var match = PermanentLinkPattern().Match(url);
        return match.Success && Guid.TryParseExact(match.Groups[1].Value, "N", out var guid) ? guid : Guid.Empty;
    }

    [Obsolete("Permanent links are built by the URL resolver.")]
    public static string GetPermanentLinkVirtualPath(Guid contentGuid, string extension) =>
        $"/link/{contentGuid:N}{extension}";

    [GeneratedRegex(@"^(?:[a-zA-Z][a-zA-Z0-9+.\-]*://[^/]*)?/link/([0-9a-fA-F]{32})(?:\.[A-Za-z0-9]+)?(?:[?#]|$)")]
    private static partial Regex PermanentLinkPattern();
}
