/*
 * Stand-in for the CMS framework: options for building preview links - one application or all,
 * the locale, and whether links carry preview tokens and are absolute.
 */
using System.Globalization;

namespace EPiServer.Applications;

public class ApplicationPreviewContext
{
    public Application? Application { get; set; }

    public CultureInfo? Locale { get; set; }

    public ApplicationPreviewContextMode Mode { get; set; }

    public bool UsePreviewTokens { get; set; }

    public bool ForceAbsoluteUrls { get; set; }
}
