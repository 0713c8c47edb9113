/*
 * The GUID text format a content source uses for its item keys.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<KeyFormat>))]
public enum KeyFormat
{
    Undefined = 0,
    Digits,
    DigitsWithHyphens,
    DigitsWithHyphensAndBraces,
    DigitsWithHyphensAndParentheses,
    DigitsWithThreeHyphens,
}
