/*
 * Stand-in for the CMS framework: compares GUID formats by name.
 */
namespace EPiServer.ContentSources;

public sealed class GuidFormatComparer : IEqualityComparer<GuidFormat>
{
    public static GuidFormatComparer IgnoreCasing { get; } = new();

    public bool Equals(GuidFormat? x, GuidFormat? y) =>
        string.Equals(x?.ToString(), y?.ToString(), StringComparison.OrdinalIgnoreCase);

    public int GetHashCode(GuidFormat obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ToString());
}
