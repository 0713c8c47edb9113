/*
 * Records per-section import outcomes and errors on a ManifestImportResult, tagging each message
 * with its section name.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.Manifests;

internal static class ManifestImportResultExtensions
{
    public static void AddOutcome(this ManifestImportResult result, string section, int importCount, string resourceNameSingular, string? resourceNamePlural = null)
    {
        // A count of zero or less records nothing. The plural defaults to the singular plus "s",
        // so 3 with "content type" gives "Successfully imported 3 content types." while 1 gives "1
        // content type."
        if (importCount > 0)
        {
            resourceNamePlural ??= $"{resourceNameSingular}s";
            result.Outcomes.Add(new(section, $"Successfully imported {importCount} {(importCount == 1 ? resourceNameSingular : resourceNamePlural)}."));
        }
    }

    public static void AddErrors(this ManifestImportResult result, string section, IEnumerable<ErrorDetail> errors)
        => result.Errors.AddRange(errors.Select(x => new ManifestImportMessage(section, x.Detail, x.Resource)));
}
