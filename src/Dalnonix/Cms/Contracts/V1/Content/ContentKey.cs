/*
 * Helpers for content keys: a content key is a GUID written as 32 lowercase hex digits without
 * hyphens. Route values are checked with IsValid, which also allows other plain keys of letters,
 * digits, '-' and '_'.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Contracts.V1.Content;

public static class ContentKey
{
    private const int MaxLength = 255;

    public static string New() => Guid.NewGuid().FormatAsKey();

    public static string FormatAsKey(this Guid guid) => guid.ToString("N");

    public static bool TryParseToGuid([NotNullWhen(true)] string? key, out Guid guid)
    {
        guid = Guid.Empty;
        return !string.IsNullOrEmpty(key) && Guid.TryParse(key, out guid);
    }

    public static bool IsValid(string key)
        => !string.IsNullOrEmpty(key)
            && key.Length <= MaxLength
            && key.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>
    /// True when both keys are non-empty and equal without regard to case.
    /// </summary>
    public static bool Equals(string? a, string? b)
        => !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
