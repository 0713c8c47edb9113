/*
 * Turns request flags into SkipContentSourceValidation bits, accepting only "references" in any
 * letter case and collecting every other flag as invalid; GetValues lists the accepted spelling.
 */
using EPiServer.ContentSources;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Service.V1.Content.ContentSources
{
    internal static class SkipContentSourceValidationParser
    {
        public const string References = "references";

        /// <summary>
        /// A null sequence yields None and true. Example: ["References", "x"] sets References yet
        /// returns false with invalidValues ["x"], so result can be partly set on failure.
        /// </summary>
        internal static bool TryParse(IEnumerable<string> skipValidationFlags, out SkipContentSourceValidation result, [NotNullWhen(false)] out IList<string>? invalidValues)
        {
            invalidValues = null;
            result = SkipContentSourceValidation.None;

            foreach (var flag in skipValidationFlags ?? [])
                switch (flag.ToLowerInvariant())
                {
                    case References:
                        result |= SkipContentSourceValidation.References;
                        break;
                    default:
                        // The list is created only on the first bad flag, keeping it null on
                        // success.
                        invalidValues ??= [];
                        invalidValues.Add(flag);
                        break;
                };

            return invalidValues == null;
        }

        public static IEnumerable<string> GetValues()
        {
            return [References];
        }
    }
}
