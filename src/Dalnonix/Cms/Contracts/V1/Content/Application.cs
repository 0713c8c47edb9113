/*
 * An application (website) served by the CMS: its hosts, entry point, asset settings and preview
 * URL formats.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Application
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public ApplicationType Type { get; set; }

    public string Source { get; set; }

    public DateTimeOffset Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTimeOffset LastModified { get; set; }

    public string LastModifiedBy { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// Starts as an empty list, yet its nullable type lets an assignment or a JSON null leave it
    /// null, so code reading it must handle both null and empty.
    /// </summary>
    public List<ApplicationHost>? Hosts { get; set; } = [];

    public bool UseApplicationSpecificAssets { get; set; }

    public ContentReference? AssetsRoot { get; set; }

    public ContentReference? EntryPoint { get; set; }

    public bool UsePreviewTokens { get; set; }

    /// <summary>
    /// Has no initializer, so a new instance holds null here until formats are assigned.
    /// </summary>
    public Dictionary<string, string>? PreviewUrlFormats { get; set; }
}
