/*
 * Runs the registered manifest section handlers one after another, in their enumeration order,
 * against one shared context. Export first rejects an unknown section filter and then runs only
 * the selected handlers. Import runs every handler against a freshly reset result.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal sealed class DefaultManifestFacade : IManifestFacade
{
    private readonly IEnumerable<IManifestSectionHandler> _handlers;

    public DefaultManifestFacade(IEnumerable<IManifestSectionHandler> handlers) => _handlers = handlers;

    public async Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default)
    {
        context.Result ??= new Manifest();

        if (context.Sections != null)
        {
            // Any rejected section adds one model error under the "sections" key that lists every
            // bad value, and then no handler runs.
            var invalidSections = context.Sections.Where(x => !ManifestSection.IsDefined(x));
            if (invalidSections.Any())
            {
                context.AddModelError($"Sections filter contains invalid manifest sections: '{string.Join("', '", invalidSections)}'.", "sections");
                return;
            }
        }

        foreach (var handler in _handlers)
        {
            // A null filter selects every handler. An empty list selects none and leaves an empty
            // manifest.
            if (context.Sections == null || context.Sections.Contains(handler.Section))
            {
                await handler.ExportAsync(context, cancellationToken);
            }
        }
    }

    public async Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default)
    {
        context.Result = new();

        foreach (var handler in _handlers)
        {
            await handler.ImportAsync(context, cancellationToken);
        }
    }
}
