/*
 * Stand-in for the CMS framework: a reference to a content item (ID) and optionally one of its
 * versions (WorkID), compared by value. The system items of the stand-in's content store have
 * fixed IDs, so the well-known references are plain values.
 */
namespace EPiServer.Core;

public class ContentReference : IEquatable<ContentReference>
{
    internal const int RootPageID = 1;
    internal const int WasteBasketID = 2;
    internal const int GlobalAssetsID = 3;
    internal const int ContentAssetsID = 4;
    internal const int BlueprintsID = 5;

    public ContentReference()
    {
    }

    public ContentReference(int contentID) : this(contentID, 0)
    {
    }

    public ContentReference(int contentID, int versionID) : this(contentID, versionID, null)
    {
    }

    public ContentReference(int contentID, int versionID, string? providerName)
    {
        ID = contentID;
        WorkID = versionID;
        ProviderName = providerName;
    }

    /// <summary>
    /// With <paramref name="resolveVersion"/> set, a reference without a WorkID loads the item's
    /// latest version in the language instead of its published one.
    /// </summary>
    public ContentReference(int contentID, int versionID, string? providerName, bool resolveVersion) : this(contentID, versionID, providerName)
    {
        ResolveVersion = resolveVersion;
    }

    public static ContentReference EmptyReference => new();

    public static ContentReference RootPage => new(RootPageID);

    public static ContentReference WasteBasket => new(WasteBasketID);

    /// <summary>0 means the item is not stored yet.</summary>
    public int ID { get; set; }

    /// <summary>The version; 0 means the item's current version.</summary>
    public int WorkID { get; set; }

    public string? ProviderName { get; set; }

    public bool IsExternalProvider => !string.IsNullOrEmpty(ProviderName);

    internal bool ResolveVersion { get; }

    public static bool IsNullOrEmpty(ContentReference? contentLink) => contentLink is null || contentLink.ID == 0;

    public ContentReference CreateWritableClone() => (ContentReference)MemberwiseClone();

    public ContentReference ToReferenceWithoutVersion() => new(ID, 0, ProviderName);

    public PageReference ToPageReference() => new(ID, WorkID, ProviderName);

    public bool Equals(ContentReference? other, bool ignoreWorkId) =>
        other is not null
        && ID == other.ID
        && (ignoreWorkId || WorkID == other.WorkID)
        && string.Equals(ProviderName ?? string.Empty, other.ProviderName ?? string.Empty, StringComparison.OrdinalIgnoreCase);

    public bool Equals(ContentReference? other) => Equals(other, false);

    public override bool Equals(object? obj) => Equals(obj as ContentReference);

    public override int GetHashCode() => HashCode.Combine(ID, WorkID, (ProviderName ?? string.Empty).ToUpperInvariant());

    public static bool operator ==(ContentReference? left, ContentReference? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ContentReference? left, ContentReference? right) => !(left == right);

    /// <summary>"ID", "ID_WorkID" or "ID_WorkID_Provider".</summary>
    public override string ToString() =>
        IsExternalProvider ? $"{ID}_{WorkID}_{ProviderName}" : WorkID > 0 ? $"{ID}_{WorkID}" : ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
