/*
 * Stand-in for the CMS framework: the loader option that picks which language branch is loaded. A
 * null culture means the master language.
 */
using System.Globalization;

namespace EPiServer.Core;

public sealed class LanguageLoaderOption : LoaderOption
{
    private LanguageLoaderOption(CultureInfo? language, bool fallbackToMaster)
    {
        Language = language;
        FallbackToMaster = fallbackToMaster;
    }

    /// <summary>The requested language; null for the master language.</summary>
    public CultureInfo? Language { get; }

    /// <summary>When the requested branch is missing, the master branch is loaded instead.</summary>
    public bool FallbackToMaster { get; }

    public static LanguageLoaderOption MasterLanguage() => new(null, false);

    public static LanguageLoaderOption FallbackWithMaster(CultureInfo? language = null) => new(language, true);

    public static LanguageLoaderOption Specific(CultureInfo? language) => new(language, false);
}
