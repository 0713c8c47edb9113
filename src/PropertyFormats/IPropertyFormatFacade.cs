/*
 * Read-only access to property formats: lookup by key, optionally including deleted ones, and
 * paged listing.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content.PropertyFormats;

internal interface IPropertyFormatFacade
{
    Task<PropertyFormat?> GetAsync(string key, bool allowDeleted = false, CancellationToken cancellationToken = default);
    Task<IPagedEnumerable<PropertyFormat>> ListAsync(ListOptions options, CancellationToken cancellationToken = default);
}
