/*
 * Special values of a locale filter: "*" selects all locales, and the empty value selects content
 * that is not localized (the invariant culture).
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public static class ContentLocales
{
    private const string All = "*";

    public static bool IsAll(string locale) => locale == All;

    public static bool IsNeutral(string locale) => string.IsNullOrEmpty(locale);
}
