/*
 * Turns locale names into cultures. A name is accepted when it is a predefined culture name (an
 * IETF BCP-47 language tag such as "en", "sv" or "en-GB"); the empty name stands for the neutral
 * (invariant) culture and is accepted only where the caller allows it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dalnonix.Cms.Extensions;

public static class CultureInfoExtensions
{
    public static bool TryGet(this string? name, [NotNullWhen(true)] out CultureInfo? culture)
    {
        culture = null;
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        try
        {
            culture = CultureInfo.GetCultureInfo(name, predefinedOnly: true);
            return true;
        }
        catch (CultureNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// With <paramref name="neutralCulture"/> an empty name succeeds with a null culture, meaning
    /// no specific culture.
    /// </summary>
    public static bool TryGet(this string? name, bool neutralCulture, out CultureInfo? culture)
    {
        if (string.IsNullOrEmpty(name))
        {
            culture = null;
            return neutralCulture;
        }
        return name.TryGet(out culture);
    }

    public static bool IsNullOrInvariant(this CultureInfo? culture)
        => culture is null || culture.Equals(CultureInfo.InvariantCulture);

    /// <summary>
    /// Whether the name is a valid locale name; an empty name is valid only with
    /// <paramref name="allowEmpty"/>.
    /// </summary>
    public static bool IsValidName(this string? name, bool allowEmpty)
        => string.IsNullOrEmpty(name) ? allowEmpty : name.TryGet(out _);
}
