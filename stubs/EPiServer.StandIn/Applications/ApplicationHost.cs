/*
 * Stand-in for the CMS framework: a host name (authority) an application answers on.
 */
using System.Globalization;

namespace EPiServer.Applications;

public class ApplicationHost
{
    public ApplicationHost(string authority)
    {
        Authority = authority;
    }

    public string? Authority { get; }

    public ApplicationHostType Type { get; set; }

    public CultureInfo? Locale { get; set; }

    public UrlScheme PreferredUrlScheme { get; set; }
}
