/*
 * Stand-in for the CMS framework: content that is stored in a language.
 */
using System.Globalization;

namespace EPiServer.Core;

public interface ILocale
{
    /// <summary>The language of the loaded version; the invariant culture for language-neutral content.</summary>
    CultureInfo Language { get; }
}
