/*
 * Stand-in for the CMS framework: a URL value held by URL properties.
 */
namespace EPiServer;

public class Url
{
    public Url(string url) : this(new Uri(url, UriKind.RelativeOrAbsolute))
    {
    }

    public Url(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }

    public override string ToString() => Uri.OriginalString;

    public override bool Equals(object? obj) => obj is Url other && Uri.Equals(other.Uri);

    public override int GetHashCode() => Uri.GetHashCode();
}
