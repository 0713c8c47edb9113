/*
 * Stand-in for the CMS framework: a visual-builder behaviour a content type supports, by its
 * canonical name (such as "SectionEnabled").
 */
namespace EPiServer.DataAbstraction;

public readonly struct CompositionBehavior : IEquatable<CompositionBehavior>
{
    private readonly string? _name;

    public CompositionBehavior(string canonicalName) => _name = canonicalName;

    public bool Equals(CompositionBehavior other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is CompositionBehavior other && Equals(other);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public override string ToString() => _name ?? string.Empty;
}
