/*
 * Links the "propertyGroups" section of configuration manifests to the property group facade.
 * Export lists the groups and writes them, together with the latest modification time, into the
 * manifest. Import wraps the manifest's groups in a section context, runs the facade import, then
 * copies its errors and saved count into the shared result.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.PropertyGroups;

internal class PropertyGroupManifestSectionHandler : IManifestSectionHandler
{
    private IPropertyGroupFacade _propertyGroupFacade;
    private const string ManifestSectionName = "propertyGroups";

    public PropertyGroupManifestSectionHandler(IPropertyGroupFacade facade)
    {
        _propertyGroupFacade = facade;
        Section = ManifestSectionName;
    }

    public ManifestSection Section { get; }

    public async Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default)
    {
        // The result may already hold other sections, so it is created only when absent.
        context.Result ??= new Manifest();

        var options = new ListPropertyGroupOptions()
        {
            // When IncludeReadOnly is not requested, filter to API-managed groups only (source = "").
            // "DEFAULT" is normalised to "" by the facade.
            Sources = context.IncludeReadOnly ? [] : ["DEFAULT"]
        };
        var groups = await _propertyGroupFacade.ListAsync(options, cancellationToken);

        context.Result.PropertyGroups = groups;
        // Appending the current value means Max never runs on an empty sequence; with no groups,
        // the existing LastModified is kept.
        context.Result.LastModified = groups.Select(x => x.LastModified).Append(context.Result.LastModified).Max();
    }

    public async Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default)
    {
        // A manifest without this section leaves Result untouched, without even creating it.
        if (context.Manifest.PropertyGroups is null)
        {
            return;
        }

        context.Result ??= new ManifestImportResult();

        var sectionContext = new ManifestSectionImportContext<PropertyGroup>()
        {
            Section = ManifestSectionName,
            Input = context.Manifest.PropertyGroups.ToList(),
            IgnoreDataLossWarnings = context.IgnoreDataLossWarnings
        };

        await _propertyGroupFacade.ImportAsync(sectionContext, cancellationToken);

        context.Result.AddErrors(ManifestSectionName, sectionContext.AllErrors);
        // The saved count is reported under the label "property group".
        context.Result.AddOutcome(ManifestSectionName, sectionContext.ImportCount, "property group");
    }
}
