/*
 * Connects the display template facade to manifest export and import under the 'displayTemplates'
 * section name. Export writes one page of up to 10,000 templates and raises the manifest's
 * LastModified to the newest template date. Import passes the manifest's templates to the facade
 * through a section context, then merges the section's errors and import count into the shared
 * result under the label 'display template'.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;

namespace Dalnonix.Cms.Service.V1.Content.DisplayTemplates;

internal class DisplayTemplateManifestSectionHandler : IManifestSectionHandler
{
    private IDisplayTemplateFacade _facade;
    private const string ManifestSectionName = "displayTemplates";

    public DisplayTemplateManifestSectionHandler(IDisplayTemplateFacade facade)
    {
        _facade = facade;
        Section = ManifestSectionName;
    }

    public ManifestSection Section { get; }

    public async Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default)
    {
        context.Result ??= new Manifest();

        var displayTemplates = await _facade.ListAsync(new() { PageSize = 10_000 },
            cancellationToken);

        context.Result.DisplayTemplates = displayTemplates;

        // The existing value is appended so Max always has an input and the date never drops below
        // what earlier sections set.
        context.Result.LastModified =
            displayTemplates.Select(x => x.LastModified)
                .Append(context.Result.LastModified)
                .Max();
    }

    public async Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default)
    {
        // With no templates section nothing runs, and the shared result is not created here.
        if (context.Manifest.DisplayTemplates is null)
        {
            return;
        }
        
        var sectionContext = new ManifestSectionImportContext<DisplayTemplate>
        {
            Section = ManifestSectionName,
            Input = context.Manifest.DisplayTemplates.ToList(),
            IgnoreDataLossWarnings = context.IgnoreDataLossWarnings
        };

        await _facade.ImportAsync(sectionContext, cancellationToken);

        context.Result ??= new ManifestImportResult();
        context.Result.AddErrors(ManifestSectionName, sectionContext.AllErrors);
        context.Result.AddOutcome(ManifestSectionName, sectionContext.ImportCount, "display template");
    }
}
