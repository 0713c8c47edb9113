/*
 * Compares content references by value; two null references are equal.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public sealed class ContentReferenceComparer : IEqualityComparer<ContentReference>
{
    public static ContentReferenceComparer Default { get; } = new();

    public bool Equals(ContentReference? x, ContentReference? y) => x is null ? y is null : x.Equals(y);

    public int GetHashCode(ContentReference obj) => obj.GetHashCode();
}
