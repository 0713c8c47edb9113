/*
 * Stand-in for the CMS framework: helpers on content items.
 */
namespace EPiServer.Core;

public static class ContentExtensions
{
    /// <summary>The language name of the item; "" when it has no language.</summary>
    public static string Locale(this IContent content) => content is ILocale locale ? locale.Language.Name : string.Empty;
}
