/*
 * Fixed identifiers for built-in content types, content items and content sources, plus sets that
 * other code checks membership against. All fields are static and built once during type
 * initialization.
 */
namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Keys for system content.
/// </summary>
internal static class SystemContentTypes
{
    public static readonly Guid RootPage = new Guid("3fa7d9e7-877b-11d3-827c-00a024cacfcb");
    public static readonly Guid RecycleBin = new Guid("4eea90cd-4210-4115-a399-6d6915554e10");
    public static readonly Guid ContentAssetFolder = new Guid("e9ab78a3-1bbf-48ef-a8d4-1c1f98e80d91");
    public static readonly Guid ContentFolder = new Guid("52f8d1e9-6d87-4db6-a465-41890289fb78");
    public static readonly Guid Section = new Guid("951a2959-cbad-4c9a-86cd-f17d3537b3d1");
    /// <summary>
    /// All holds every type key. Hidden is All without ContentFolder and Section. HiddenContent
    /// holds only ContentAssetFolder.
    /// </summary>
    public static readonly HashSet<Guid> All = [RootPage, RecycleBin, ContentAssetFolder, ContentFolder, Section];
    public static readonly HashSet<Guid> Hidden = [RootPage, RecycleBin, ContentAssetFolder];
    public static readonly HashSet<Guid> HiddenContent = [ContentAssetFolder];
}

/// <summary>
/// Keys for system content.
/// </summary>
internal static class SystemContent
{
    /// <summary>
    /// These keys are 32 hex digits with no hyphens, a format the Guid string constructor accepts,
    /// which is how AllGuids is built.
    /// </summary>
    public const string RootPage = "43f936c99b234ea397b261c538ad07c9";
    public const string RecycleBin = "2f40ba47f4fc47aea2440b909d4cf988";
    public const string GlobalAssets = "e56f85d0e8334e02976a2d11fe4d598c";
    public const string ContentAssets = "99d5752961f247c080c0f91eca6af1ac";
    public const string Blueprints = "02b151407e694ac7a7ef838cf1908458";
    /// <summary>
    /// The case-insensitive comparer lets upper-case forms of these keys match.
    /// </summary>
    public static readonly HashSet<string> AllKeys = new(StringComparer.OrdinalIgnoreCase) { RootPage, RecycleBin, GlobalAssets, ContentAssets, Blueprints };
    /// <summary>
    /// This must stay below AllKeys, because static initializers run in textual order and AllKeys
    /// would otherwise still be null here.
    /// </summary>
    public static readonly HashSet<Guid> AllGuids = [.. AllKeys.Select(x => new Guid(x))];
    /// <summary>
    /// Hidden and Restricted do not overlap, and together they cover all five keys.
    /// </summary>
    public static readonly HashSet<string> Hidden = new(StringComparer.OrdinalIgnoreCase) { RecycleBin, ContentAssets, Blueprints };
    public static readonly HashSet<string> Restricted = new(StringComparer.OrdinalIgnoreCase) { RootPage, GlobalAssets };
}

internal static class SystemContentSources
{
    public const string ItemContentSource = "Item";
    public const string AssetItemContentSource = "AssetItem";
    public const string ImageItemContentSource = "ImageItem";
    /// <summary>
    /// Source names are compared without regard to case, so "item" matches ItemContentSource.
    /// </summary>
    public static readonly HashSet<string> Restricted = new(StringComparer.OrdinalIgnoreCase) { ItemContentSource, AssetItemContentSource, ImageItemContentSource };
}
