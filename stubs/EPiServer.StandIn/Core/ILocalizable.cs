/*
 * Stand-in for the CMS framework: content that has one branch per language.
 */
using System.Globalization;

namespace EPiServer.Core;

public interface ILocalizable : ILocale
{
    IEnumerable<CultureInfo> ExistingLanguages { get; }

    CultureInfo MasterLanguage { get; }
}
