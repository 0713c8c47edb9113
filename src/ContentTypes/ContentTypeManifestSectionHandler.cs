/*
 * Moves content type definitions between the CMS and the content type section of a manifest.
 * Export lists types through the facade and stores them along with the newest modification time.
 * Import fetches the types already in the CMS, sorts the manifest's types so that referenced types
 * come first, and hands them to the facade only if sorting reported no problems. Errors and the
 * import count are recorded in the manifest result under the section name.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes
{
    /// <summary>
    /// Manifest section handler for content types
    /// </summary>
    internal class ContentTypeManifestSectionHandler : IManifestSectionHandler
    {
        private IContentTypeFacade _facade;
        private const string ManifestSectionName = "contentTypes";

        /// <summary>
        /// Used on import: it requests up to 10000 types with an empty source filter, so that
        /// references to types already in the CMS are not reported as missing.
        /// </summary>
        private static readonly ListContentTypeOptions AllContentTypesListOptions = new(null, null)
        {
            PageSize = 10000,
            Sources = Array.Empty<string>()
        };

        public ContentTypeManifestSectionHandler(IContentTypeFacade facade)
        {
            _facade = facade;
            Section = ManifestSectionName;
        }

        public ManifestSection Section { get; }

        /// <summary>
        /// Archive the content and content property type definitions to a manifest model
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        public async Task ExportAsync(ManifestExportContext context, CancellationToken cancellationToken = default)
        {
            context.Result ??= new();

            // Without IncludeReadOnly the listing is limited to the DEFAULT source; at most 10000
            // types are requested.
            var listOptions = new ListContentTypeOptions(null, null)
            {
                PageSize = 10000,
                Sources = context.IncludeReadOnly ? Array.Empty<string>() : new[] { "DEFAULT" }
            };
            var contentTypes = await _facade.ListAsync(listOptions, cancellationToken);
            context.Result.ContentTypes = contentTypes;
            // Appending the existing result value keeps a later timestamp set by another section,
            // and gives Max a value even when the listing is empty.
            context.Result.LastModified = contentTypes.Select(x => x.LastModified).Append(context.Result.LastModified).Max();
        }

        /// <summary>
        /// Import content types and content properties in the manifest into CMS
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        public async Task ImportAsync(ManifestImportContext context, CancellationToken cancellationToken = default)
        {
            // A manifest without a content type section leaves the result untouched.
            if (context.Manifest.ContentTypes is not null)
            {
                context.Result ??= new();

                var importContext = new ManifestSectionImportContext<ContentType>()
                {
                    Section = ManifestSectionName,
                    Input = context.Manifest.ContentTypes.ToList(),
                    IgnoreDataLossWarnings = context.IgnoreDataLossWarnings
                };
                var allTypes = await _facade.ListAsync(AllContentTypesListOptions, cancellationToken);
                // Sorts importContext.Input in place, so the facade below receives the types in
                // dependency order. The import context also collects the sorter's errors.
                ContentTypeDependencySorter.SortAndVerify(importContext.Input, allTypes, importContext);
                if (importContext.HasProblems)
                {
                    context.Result.AddErrors(ManifestSectionName, importContext.AllErrors);
                }
                else if (importContext.Input.Count > 0)
                {
                    // An empty section skips the facade call and reports no outcome.
                    try
                    {
                        await _facade.ImportAsync(importContext, cancellationToken);
                    }
                    catch (InvalidModelException ex) when (ex.Errors.Count > 0)
                    {
                        // Each validation error is tied to the failing model's key when that model
                        // is a ContentType. An InvalidModelException that carries no errors falls
                        // through to the general catch.
                        foreach (var error in ex.Errors)
                        {
                            importContext.AddError(error.Detail, (ex.Model as ContentType)?.Key);
                        }
                    }
                    catch (Exception ex)
                    {
                        importContext.AddError(ex.Message, null);
                    }

                    context.Result.AddErrors(ManifestSectionName, importContext.AllErrors);
                    // The outcome is added even after a failure, using whatever count the import
                    // context holds.
                    context.Result.AddOutcome(ManifestSectionName, importContext.ImportCount, "content type");
                }
            }
        }
    }
}
