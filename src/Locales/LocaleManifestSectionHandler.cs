/*
 * Connects the locale facade to manifest export and import under the 'locales' section name.
 * Export writes one page of up to 10,000 locales into the manifest and advances its LastModified.
 * Import wraps the manifest's locales in a section context, hands them to the facade, and then
 * merges the section's errors and import count into the shared result.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;

namespace Dalnonix.Cms.Service.V1.Content.Locales;

internal class LocaleManifestSectionHandler : IManifestSectionHandler
{
    private ILocalesFacade _facade;
    private const string ManifestSectionName = "locales";

    public LocaleManifestSectionHandler(ILocalesFacade facade)
    {
        _facade = facade;
        Section = ManifestSectionName;
    }

    public ManifestSection Section { get; }

    public async Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default)
    {
        context.Result ??= new Manifest();

        var locales = await _facade.ListAsync(new() { PageSize = 10_000 },
            cancellationToken);

        context.Result.Locales = locales;

        // Appending the manifest's current value gives Max at least one input and keeps the date
        // from dropping below what earlier sections set.
        context.Result.LastModified =
            locales.Select(x => x.LastModified)
                .Append(context.Result.LastModified)
                .Max();
    }

    public async Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default)
    {
        // A manifest without a locales section is skipped, and no outcome is added for it.
        if (context.Manifest.Locales is null)
        {
            return;
        }

        context.Result ??= new ManifestImportResult();

        var sectionContext = new ManifestSectionImportContext<Locale>
        {
            Section = ManifestSectionName,
            Input = context.Manifest.Locales.ToList(),
            IgnoreDataLossWarnings = context.IgnoreDataLossWarnings
        };

        await _facade.ImportAsync(sectionContext, cancellationToken);

        context.Result.AddErrors(ManifestSectionName, sectionContext.AllErrors);
        context.Result.AddOutcome(ManifestSectionName, sectionContext.ImportCount, "locale");
    }
}
