/*
 * Stand-in for the CMS framework: the base kind of a content type (Page, Block, Media, ...), held
 * as its name. Names compare ignoring case, a string converts to it, and Undefined is the empty
 * name (also the default value).
 */
namespace EPiServer.DataAbstraction;

public readonly struct ContentTypeBase : IEquatable<ContentTypeBase>
{
    private readonly string? _name;

    public ContentTypeBase(string name) => _name = name;

    public static ContentTypeBase Undefined { get; } = new(string.Empty);
    public static ContentTypeBase Page { get; } = new("Page");
    public static ContentTypeBase Block { get; } = new("Block");
    public static ContentTypeBase Media { get; } = new("Media");
    public static ContentTypeBase Image { get; } = new("Image");
    public static ContentTypeBase Video { get; } = new("Video");
    public static ContentTypeBase Folder { get; } = new("Folder");
    public static ContentTypeBase Experience { get; } = new("Experience");
    public static ContentTypeBase Section { get; } = new("Section");

    public static implicit operator ContentTypeBase(string name) => new(name);

    public static bool operator ==(ContentTypeBase left, ContentTypeBase right) => left.Equals(right);

    public static bool operator !=(ContentTypeBase left, ContentTypeBase right) => !left.Equals(right);

    public bool Equals(ContentTypeBase other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is ContentTypeBase other && Equals(other);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public override string ToString() => _name ?? string.Empty;
}
