/*
 * Route paths, path segments, query keys and header names used by the content API. All paths are
 * absolute under /_cms/v1, and changesets, access rights and approval definitions sit under an
 * experimental segment. Segment and custom-method constants are single path parts without slashes.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class ContentServiceInfo
{
    public const string ClientName = "content";

    private const string OpenApiDocumentName = "content-openapi.json";

    /// <summary>
    /// This is a valid const because both parts are constants; it yields
    /// /_cms/v1/docs/content-openapi.json.
    /// </summary>
    public const string OpenApiSpecification = $"/_cms/v1/docs/{OpenApiDocumentName}";

    public const string ContentPath = "/_cms/v1/content";
    public const string ContentVersionSegment = "versions";
    public const string ContentLocaleSegment = "locales";

    public const string ContentCopyCustomMethod = "copy";
    public const string ContentUndeleteCustomMethod = "undelete";

    public const string PathSegment = "path";

    /// <summary>
    /// Has the same "items" value as ChangesetItemsSegment.
    /// </summary>
    public const string ItemsSegment = "items";
    public const string AssetsSegment = "assets";
    public const string PreviewsSegment = "previews";

    public const string ContentTypesPath = "/_cms/v1/contenttypes";
    public const string ContentSourcesPath = "/_cms/v1/contentsources";
    public const string BlueprintsPath = "/_cms/v1/blueprints";
    public const string ContentTypeBindingsPath = "/_cms/v1/contenttypebindings";
    public const string PropertyGroupsPath = "/_cms/v1/propertygroups";
    public const string PropertyFormatsPath = "/_cms/v1/propertyformats";
    /// <summary>
    /// A query-string key, not a path segment.
    /// </summary>
    public const string LocaleQueryKey = "locale";

    public const string ChangesetsPath = "/_cms/v1/experimental/changesets";
    public const string ChangesetItemsSegment = "items";
    public const string DisplayTemplatesPath = "/_cms/v1/displaytemplates";
    public const string AccessRightsPath = "/_cms/v1/experimental/accessrights";
    public const string ApprovalDefinitionsPath = "/_cms/v1/experimental/approvaldefinitions";
    public const string LocalesPath = "/_cms/v1/locales";
    public const string ApplicationsPath = "/_cms/v1/applications";
    public const string ManifestPath = "/_cms/v1/manifest";

    /// <summary>
    /// All three custom header names share the cms- prefix.
    /// </summary>
    public const string PermanentDeleteHeader = "cms-permanent-delete";
    public const string IgnoreDataLossWarningsHeader = "cms-ignore-data-loss-warnings";
    public const string ContentVersionLocationHeader = "cms-content-version-location";

}
