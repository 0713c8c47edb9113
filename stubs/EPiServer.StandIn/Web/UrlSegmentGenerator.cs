/*
 * Stand-in for the CMS framework: the plain URL segment generator. A segment may hold letters,
 * digits and "-", "_", "." and "~". Create turns a name into such a segment.
 */
using System.Text;

namespace EPiServer.Web;

public sealed class UrlSegmentGenerator : IUrlSegmentGenerator
{
    public bool IsValid(string? segment) =>
        string.IsNullOrEmpty(segment) || segment.All(IsSegmentChar);

    /// <summary>A lower-case segment made from the name: other characters become "-".</summary>
    internal static string Create(string? name)
    {
        var builder = new StringBuilder();
        foreach (var c in (name ?? string.Empty).Trim().ToLowerInvariant())
        {
            var next = IsSegmentChar(c) && c < 128 ? c : '-';
            if (next != '-' || (builder.Length > 0 && builder[^1] != '-'))
            {
                builder.Append(next);
            }
        }
        return builder.ToString().Trim('-');
    }

    private static bool IsSegmentChar(char c) => char.IsLetterOrDigit(c) || c is '-' or '_' or '.' or '~';
}
