/*
 * Converts permanent link URLs into public content reference URLs and back, so that nothing the
 * permanent link carried is lost on a round trip. Going outward, the content GUID becomes the
 * reference key, the language parameter becomes the locale and the provider name comes from the
 * permanent link mapper. The remaining path, other query parameters and fragment are packed into
 * the single "extra" query parameter. Going inward, the reference is replaced by a permanent link
 * virtual path and the extra value is unpacked into query parameters and a fragment again. Both
 * directions escape fragments through EncodeFragment and resolve relative URLs against the same
 * placeholder base URI.
 */
using System.Web;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using PublicContentReference = Dalnonix.Cms.Contracts.V1.Content.ContentReference;
using ContentKey = Dalnonix.Cms.Contracts.V1.Content.ContentKey;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Maps between internal cms URLs and public cms URLs
/// </summary>
/// <param name="permanentLinkMapper"></param>
internal class ContentLinkMapper(IPermanentLinkMapper permanentLinkMapper)
{
    /// <summary>
    /// The name of the query string parameter that contains the raw text
    /// assigned to a content item that could not be parsed into a content reference.
    /// </summary>
    public const string ExtraParameterName = "extra";

    // Carrier base URI used purely for relative-reference resolution.
    // "cms" is an unregistered scheme that will never actually be dispatched.
    // ReSharper disable once InconsistentNaming
    private static readonly Uri BaseUri = new Uri("cms://temp.internal");


    /// <summary>
    /// Maps an internal URL to an external URL.
    /// </summary>
    /// <remarks>
    /// The internal URL is a permanent link URL while the external URL is a reference to that content.
    /// The method by default discards the remaining path segments and only returns a reference to the content item.
    /// However, if the remaining path segments consists of something other than "/" they are saved in the "extra" query string parameter.
    /// This way the outbound URL contains all the information necessary but at the cost of a longer URL.
    /// </remarks>
    /// <param name="internalUrl">The internal URL to map.</param>
    /// <param name="externalUrl">When mapping was a success contains the external URL corresponding with the given internal URL.</param>
    /// <returns>True when the mapping was a success; otherwise false.</returns>
    public bool TryMapToExternal(string? internalUrl, out string externalUrl)
    {
        // On every false return the caller receives the input unchanged.
        externalUrl = internalUrl;

        // The fragment is cut off before any parsing, so the GUID lookup and query parsing see
        // only the path and query.
        var fragmentStart = string.IsNullOrEmpty(internalUrl) ? -1 : internalUrl.IndexOf('#');
        // string.Empty is a deliberate sentinel here; it represents an absent fragment.
        var fragment = fragmentStart >= 0 ? internalUrl![(fragmentStart + 1)..] : string.Empty;
        var url = fragmentStart >= 0 ? internalUrl![..fragmentStart] : internalUrl;

        var contentGuid = PermanentLinkUtility.GetGuid(url);
        // No GUID could be read, so the input is not treated as a permanent link.
        if (contentGuid == default)
        {
            return false;
        }

        var map = permanentLinkMapper.Find(contentGuid);

        if (!url.Contains('?') && string.IsNullOrEmpty(fragment) && string.IsNullOrEmpty(map?.ContentReference.ProviderName))
        {
            // No query, no fragment and no provider name; return a simple content reference URL.
            externalUrl = new PublicContentReference(ContentKey.FormatAsKey(contentGuid)).ToString();
            return true;
        }

        // Resolving against BaseUri lets a relative permanent link, such as a site-rooted path,
        // parse as a full URI whose Query can be read.
        if (!Uri.TryCreate(BaseUri, url, out var uri))
        {
            return false;
        }

        var queryParameters = QueryHelpers.ParseQuery(uri.Query);
        queryParameters.TryGetValue(RoutingConstants.LanguageQueryParameter, out var locale);
        queryParameters.TryGetValue(RoutingConstants.RemainingPathParameter, out var remainingPath);
        // Language and remaining path are removed so that only the other query parameters end up
        // in extra.
        queryParameters.Remove(RoutingConstants.LanguageQueryParameter);
        queryParameters.Remove(RoutingConstants.RemainingPathParameter);

        var contentReference = new PublicContentReference(ContentKey.FormatAsKey(contentGuid), locale.ToString(), string.Empty, map?.ContentReference.ProviderName ?? string.Empty);
        externalUrl = contentReference.ToString();

        // Example: remaining path "/sub", leftover query b=2 and fragment "top" give extra
        // "/sub?b=2#top". With no remaining path, the same input gives "?b=2#top".
        var extra = remainingPath.ToString();
        if (queryParameters.Count > 0)
        {
            extra = QueryHelpers.AddQueryString(extra, queryParameters);
        }

        if (!string.IsNullOrEmpty(fragment))
        {
            extra += '#' + fragment;
        }

        // The fragment part of the extra value is escaped so that it forms a valid URI fragment.
        var fragmentIndex = extra.IndexOf('#');
        if (fragmentIndex >= 0)
        {
            extra = extra[..(fragmentIndex + 1)] + EncodeFragment(extra[(fragmentIndex + 1)..]);
        }

        // When only a locale or provider name has to be carried, the reference alone is returned.
        if (string.IsNullOrEmpty(extra))
        {
            return true;
        }

        // AddQueryString percent-encodes the value, so the '?' and '#' inside extra travel as part
        // of the parameter rather than splitting the URL.
        externalUrl = QueryHelpers.AddQueryString(externalUrl, ContentLinkMapper.ExtraParameterName, extra);
        return true;
    }

    /// <summary>
    /// Maps an external URL to an internal URL.
    /// </summary>
    /// <remarks>
    /// The opposite of <see cref="TryMapToExternal(string, out string)"/> and supports the same functionality.
    /// </remarks>
    /// <param name="externalUrl">The external URL to map.</param>
    /// <param name="internalUrl">When mapping was a success contains the internal URL corresponding with the given external URL.</param>
    /// <returns>True when the mapping was a success; otherwise false.</returns>
    public static bool TryMapToInternal(string externalUrl, out string? internalUrl)
    {
        // On every false return internalUrl keeps the external value.
        internalUrl = externalUrl;

        // All three checks must pass: the text must parse as a reference, its key must be a GUID,
        // and the whole string must be an absolute URI.
        if (!PublicContentReference.TryParse(externalUrl, out var parsedUrl)
            || !Guid.TryParse(parsedUrl.Key, out var contentGuid)
            || !Uri.TryCreate(externalUrl, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // Start by getting the permanent link URL corresponding with the given ID.
#pragma warning disable CS0618 // EPiServer.Web.PermanentLinkUtility.GetPermanentLinkVirtualPath is obsolete
        internalUrl = PermanentLinkUtility.GetPermanentLinkVirtualPath(contentGuid, ".aspx");
#pragma warning restore CS0618

        var fragmentStart = externalUrl.IndexOf('#');
        var fragment = fragmentStart >= 0 ? externalUrl[(fragmentStart + 1)..] : string.Empty;
        var url = fragmentStart >= 0 ? externalUrl[..fragmentStart] : externalUrl;
        // Without a query there is no locale or extra to restore, so only the outer fragment is
        // carried over.
        if (!url.Contains('?'))
        {
            internalUrl = AppendFragment(internalUrl, fragment);

            return true;
        }

        // Since the query string contains a question mark there is additional information.
        // Start by getting the "extra" query string parameter which contains the non-reference URL (if any).
        var query = QueryHelpers.ParseQuery(uri.Query);
        query.TryGetValue(ExtraParameterName, out var extra);

        var queryParameters = new Dictionary<string, StringValues>();

        // Then add the locale (if any) to the query string.
        if (!string.IsNullOrEmpty(parsedUrl.Locale))
        {
            // The locale comes from the parsed reference, not from the raw query.
            queryParameters[RoutingConstants.LanguageQueryParameter] = parsedUrl.Locale;
        }

        // And lastly check if the extra query parameter contains anything and add that to the internal URL.
        if (!string.IsNullOrEmpty(extra))
        {
            var extraString = extra.ToString();
            var extraFragmentStart = extraString.IndexOf('#');
            if (extraFragmentStart >= 0)
            {
                // A fragment stored inside extra replaces the outer fragment.
                fragment = extraString[(extraFragmentStart + 1)..];
                extraString = extraString[..extraFragmentStart];
            }

            // Resolving extra against BaseUri turns "?b=2" into path "/" with query b=2, and
            // "/sub?b=2" into path "/sub" with query b=2. This reverses the packing done by
            // TryMapToExternal.
            if (Uri.TryCreate(BaseUri, extraString, out var extraUri))
            {
                foreach (var (key, value) in QueryHelpers.ParseQuery(extraUri.Query))
                {
                    queryParameters.Add(key!, value);
                }

                // A path of just "/" means no remaining path was packed, so no remaining path
                // parameter is written.
                if (!extraUri.AbsolutePath.Equals("/", StringComparison.OrdinalIgnoreCase))
                {
                    queryParameters[RoutingConstants.RemainingPathParameter] = extraUri.AbsolutePath;
                }
            }
        }

        if (queryParameters.Count > 0)
        {
            internalUrl = QueryHelpers.AddQueryString(internalUrl, queryParameters);
        }

        internalUrl = AppendFragment(internalUrl, fragment);

        return true;
    }

    /// <summary>
    /// An empty fragment leaves the URL without a trailing '#'.
    /// </summary>
    private static string AppendFragment(string url, string fragment)
        => string.IsNullOrEmpty(fragment) ? url : url + "#" + EncodeFragment(fragment);

    /// <summary>
    /// Percent-encodes fragment content so it can be placed after '#' in a URL,
    /// while preserving valid subdelimiters exactly as Uri normalization would.
    /// </summary>
    private static string EncodeFragment(string fragment)
    {
        // An empty or null fragment is returned as it is.
        if (string.IsNullOrEmpty(fragment))
        {
            return fragment;
        }

        // Let .NET normalize the fragment using its official algorithm
        if (Uri.TryCreate(BaseUri, "#" + fragment, out var uri) && uri.Fragment.Length > 0)
        {
            // Uri.Fragment includes the leading '#'
            return uri.Fragment[1..]
                      .Replace("'", "%27", StringComparison.Ordinal);
        }

        // Fallback: escape everything
        return Uri.EscapeDataString(fragment)
                  .Replace("'", "%27", StringComparison.Ordinal);
    }
}
