/*
 * Writes the Preference-Applied response header (RFC 7240) that tells the client which return
 * preference the response honoured.
 */
using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Service.V1.Library;

internal static class PreferenceAppliedExtensions
{
    /// <summary>
    /// Adds "return=minimal" or "return=representation"; nothing without a return preference.
    /// </summary>
    public static void AppendPreferenceApplied(this IHeaderDictionary headers, ResponsePreference? preference)
    {
        var value = preference?.Return switch
        {
            ReturnPreference.Minimal => "return=minimal",
            ReturnPreference.Representation => "return=representation",
            _ => null,
        };
        if (value is not null)
        {
            headers.Append("Preference-Applied", value);
        }
    }
}
