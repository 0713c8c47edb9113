/*
 * Manages the items of a changeset, each tying one content version and locale to an EPiServer
 * project. Public content keys and versions are turned into internal content references through
 * ContentReferenceMapper. Items are looked up by reference and then checked against the changeset
 * key. Creation loads the content version through EPiContentLoader to check that it exists and
 * matches the locale before saving. Listing pages through the repository and resolves content keys
 * in one permanent-link lookup.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal class DefaultChangesetItemFacade : IChangesetItemFacade
{
    private ProjectRepository _projectRepository;
    private IPermanentLinkMapper _linkMapper;
    private ContentReferenceMapper _referenceMapper;
    private EPiContentLoader _contentLoader;

    public DefaultChangesetItemFacade(
        ProjectRepository projectRepository,
        IPermanentLinkMapper linkMapper,
        ContentReferenceMapper referenceMapper,
        EPiContentLoader contentLoader)
    {
        _projectRepository = projectRepository;
        _linkMapper = linkMapper;
        _referenceMapper = referenceMapper;
        _contentLoader = contentLoader;
    }

    public Task<ChangesetItem?> GetAsync(
        string changeset,
        string key,
        string version,
        CancellationToken cancellationToken = default)
    {
        var projectItem = GetProjectItem(changeset, key, version);
        if (projectItem is null)
        {
            return Task.FromResult<ChangesetItem?>(null);
        }

        return Task.FromResult<ChangesetItem?>(MapToPublic(projectItem));
    }

    /// <summary>
    /// Builds the public item from the internal reference; the locale comes from the item's stored
    /// language, not from the request.
    /// </summary>
    private ChangesetItem MapToPublic(ProjectItem projectItem)
    {
        var reference = _referenceMapper.MapToPublic(projectItem.ContentLink);

        return new ChangesetItem
        {
            Content = reference.Key,
            Version = reference.Version,
            Locale = projectItem.Language.Name,
            Category = projectItem.Category
        };
    }

    public async Task ListAsync(ChangesetItemListQueryContext context, CancellationToken cancellationToken = default)
    {
        var parent = _projectRepository.Get(context.Key);
        if (parent is null)
        {
            context.ChangesetNotFound();
            return;
        }

        var listOptions = context.Options;
        // Skip is PageSize times PageIndex, so PageIndex is zero-based: page size 20 and index 2
        // skip the first 40 items. The total count comes back through the out parameter for the
        // page metadata.
        var items = _projectRepository.ListItems(
            parent.ID,
            default,
            listOptions.PageSize * listOptions.PageIndex,
            listOptions.PageSize,
            out var totalCount);

        // Resolves all content links in one call instead of one lookup per item.
        var linkMap = _linkMapper.Find(items.Select(x => x.ContentLink));

        // Each item's key comes from the link entry whose reference equals the item's link with
        // the version ignored, while the version string comes from the item's own WorkID.
        context.Result = PagedEnumerable.Create(
            items
                .Select(x => new ChangesetItem
                {
                    Content = ContentKey.FormatAsKey(linkMap.First(y => y.ContentReference.Equals(x.ContentLink, true)).Guid),
                    Version = x.ContentLink.WorkID.ToString(CultureInfo.InvariantCulture),
                    Locale = x.Language.Name,
                    Category = x.Category
                }),
            listOptions.PageIndex,
            listOptions.PageSize,
            totalCount);
    }

    public async Task CreateAsync(ChangesetItemCreateCommandContext context, CancellationToken cancellationToken = default)
    {
        // Model validation runs before the changeset lookup, so a malformed body is reported even
        // for an unknown changeset.
        if (!context.ValidateModel())
        {
            return;
        }

        var project = _projectRepository.Get(context.Key);
        if (project is null)
        {
            context.ChangesetNotFound();
            return;
        }

        // Loads the requested version with read access.
        var contentVersion = _contentLoader.GetContentVersion(
            context.Input.Content,
            context.Input.Version,
            string.Empty,
            false,
            false,
            false,
            false,
            false,
            false,
            true,
            AccessLevel.Read);

        if (contentVersion is null)
        {
            // A second load without a version tells a missing content item apart from a missing
            // version: the content error is added only when the item itself is absent, and the
            // version error is always added.
            if (_contentLoader.GetContentVersion(
                context.Input.Content,
                string.Empty,
                string.Empty,
                false,
                false,
                false,
                false,
                false,
                false,
                true,
                AccessLevel.Read) is null)
            {
                context.AddModelError($"Unable to find content with key '{context.Input.Content}'.", "content");
            }

            context.AddModelError($"Unable to find version '{context.Input.Version}' for content with key '{context.Input.Content}'.", "version");

            return;
        }

        // An empty input locale skips this check; otherwise it must equal the version's own
        // locale.
        if (!string.IsNullOrEmpty(context.Input.Locale) && contentVersion.Locale() != context.Input.Locale)
        {
            context.AddModelError($"The content with key '{context.Input.Content}' and version '{context.Input.Version}' does not match the provided locale '{context.Input.Locale}'.", "locale");

            return;
        }

        // Looks for items that reference this exact content version in any changeset; any match is
        // reported as a conflict.
        var existingItems = _projectRepository.GetItems([contentVersion.ContentLink]);
        if (existingItems is not null && existingItems.Any())
        {
            context.ConflictingResource($"The changeset item for the content with key '{context.Input.Content}' and version '{context.Input.Version}' already exists.");

            return;
        }

        // Language is taken from the content version, so an input with no locale still stores the
        // version's locale.
        var item = new ProjectItem
        {
            ProjectID = project.ID,
            ContentLink = contentVersion.ContentLink,
            Category = context.Input.Category,
            Language = new CultureInfo(contentVersion.Locale())
        };

        _projectRepository.SaveItems([item]);

        if (context.ReturnRepresentation)
        {
            // Reloads through GetAsync, which finds the item again by content key and version.
            context.Result = await GetAsync(context.Key, context.Input.Content, context.Input.Version, cancellationToken);
        }
    }

    public async Task DeleteAsync(ChangesetItemDeleteCommandContext context, CancellationToken cancellationToken = default)
    {
        var projectItem = GetProjectItem(context.Changeset, context.Content, context.Version);

        if (projectItem is null)
        {
            context.NotFound();
            return;
        }

        // After deletion the item is mapped from the copy already held in memory.
        _projectRepository.DeleteItems([projectItem.ID]);

        if (context.ReturnRepresentation)
        {
            context.Result = MapToPublic(projectItem);
        }
    }

    private ProjectItem? GetProjectItem(string changeset, string key, string version)
    {
        // A key and version that do not resolve give the empty reference and end the lookup.
        var reference = _referenceMapper.MapToInternal(key, version);
        if (reference == EPiServer.Core.ContentReference.EmptyReference)
        {
            return null;
        }

        var items = _projectRepository.GetItems([reference]);
        if (items is null || !items.Any())
        {
            return null;
        }

        // Only the first item for the reference decides the project; if that project's alias
        // differs from the requested changeset, ignoring case, the item counts as not found.
        var project = _projectRepository.Get(items.First().ProjectID);
        if (project is null)
        {
            return null;
        }

        if (!project.Alias.Equals(changeset, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return items.First();
    }
}
