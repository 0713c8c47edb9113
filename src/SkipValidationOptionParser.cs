/*
 * Parses skip-validation flags into a SkipValidationOption bit set and maps that set onto
 * EPiServer SaveAction bits. Flags match case-insensitively, "*" sets both bits, and unknown flags
 * are all collected rather than stopping at the first.
 */
using EPiServer.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dalnonix.Cms.Service.V1.Content
{
    [Flags]
    internal enum SkipValidationOption
    {
        None = 0,
        Data = 1,
        References = 2,
        /// <summary>
        /// Because All is the union, HasFlag checks for Data and for References both succeed on it.
        /// </summary>
        All = Data | References,
    }

    internal static class SkipValidationOptionParser
    {
        public const string SkipAll = "*";
        public const string Data = "data";
        public const string References = "references";

        public static bool TryParse(IEnumerable<string> skipValidationFlags, out SkipValidationOption result, [NotNullWhen(false)] out IList<string>? invalidValues)
        {
            invalidValues = null;
            result = SkipValidationOption.None;

            // Bits are OR-ed, so repeats are harmless: ["data", "*", "DATA"] gives All.
            foreach (var flag in skipValidationFlags ?? Enumerable.Empty<string>())
                switch (flag.ToLowerInvariant())
                {
                    case SkipAll:
                        result |= SkipValidationOption.All;
                        break;
                    case Data:
                        result |= SkipValidationOption.Data;
                        break;
                    case References:
                        result |= SkipValidationOption.References;
                        break;
                    default:
                        invalidValues ??= [];
                        invalidValues.Add(flag);
                        break;
                };

            return invalidValues == null;
        }

        /// <summary>
        /// Data maps to SkipValidation and References to SuppressChangeState; None gives
        /// SaveAction.None and All gives both.
        /// </summary>
        public static SaveAction ToSaveAction(SkipValidationOption skipOption)
        {
            var result = SaveAction.None;

            if (skipOption.HasFlag(SkipValidationOption.Data))
                result |= SaveAction.SkipValidation;

            if (skipOption.HasFlag(SkipValidationOption.References))
                result |= SaveAction.SuppressChangeState;

            return result;
        }

        public static IEnumerable<string> GetValues()
        {
            return [SkipAll, Data, References];
        }
    }
}
