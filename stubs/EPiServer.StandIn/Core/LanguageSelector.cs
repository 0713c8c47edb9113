/*
 * Stand-in for the CMS framework: names the language a content item is loaded in.
 */
using System.Globalization;

namespace EPiServer.Core;

public sealed class LanguageSelector
{
    private LanguageSelector(CultureInfo? language)
    {
        Language = language;
    }

    /// <summary>Null for the master language.</summary>
    public CultureInfo? Language { get; }

    public static LanguageSelector MasterLanguage() => new(null);
}
