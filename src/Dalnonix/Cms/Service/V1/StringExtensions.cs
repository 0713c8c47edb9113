/*
 * String helpers for contract names and optional values.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class StringExtensions
{
    /// <summary>
    /// Null for null or an empty string, otherwise the value.
    /// </summary>
    public static string? EmptyToNull(this string? value)
    {
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>
    /// The JSON property name of a member name: "AssetsRoot" becomes "assetsRoot".
    /// </summary>
    public static string ToJsonPropertyNameFirstCharLowerCase(this string name)
    {
        return name.Length > 0 && char.IsUpper(name[0]) ? char.ToLowerInvariant(name[0]) + name[1..] : name;
    }
}
