/*
 * Stand-in for the CMS framework: the text format of GUID keys a content source uses, or
 * Undefined for keys that are not GUIDs.
 */
namespace EPiServer.ContentSources;

public sealed class GuidFormat
{
    private readonly string _value;

    private GuidFormat(string value) => _value = value;

    public static GuidFormat Digits { get; } = new("Digits");

    public static GuidFormat DigitsWithHyphens { get; } = new("DigitsWithHyphens");

    public static GuidFormat DigitsWithHyphensAndBraces { get; } = new("DigitsWithHyphensAndBraces");

    public static GuidFormat DigitsWithHyphensAndParentheses { get; } = new("DigitsWithHyphensAndParentheses");

    public static GuidFormat DigitsWithThreeHyphens { get; } = new("DigitsWithThreeHyphens");

    public static GuidFormat Undefined { get; } = new("Undefined");

    public override string ToString() => _value;
}
