/*
 * Manages property groups over two CMS stores: editable tab definitions, and group definitions
 * registered from deployed models. Reads check tab definitions first under the mapped internal
 * key, then group definitions under the raw key. Listing merges both stores, and tab entries win
 * when keys collide. Writes only ever touch the tab repository, and create and import refuse keys
 * held by a typed group. Each command reports its outcome through its context and returns early
 * instead of throwing.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Service.V1.Content.PropertyGroups;

/// <summary>
/// Default property group facade implementation.
/// </summary>
internal sealed class DefaultPropertyGroupFacade : IPropertyGroupFacade
{
    private EPiServer.DataAbstraction.ITabDefinitionRepository _tabDefinitionRepository;
    private EPiServer.DataAbstraction.GroupDefinitionRepository _groupDefinitionRepository;
    private PropertyGroupMapper _mapper;
    /// <summary>
    /// GetAsync returns null without any lookup for keys that are empty or longer than this.
    /// </summary>
    private const int KeyMaxLength = 255;
    /// <summary>
    /// Name of the exception data entry that ImportAsync checks to tell reserved names from
    /// duplicates.
    /// </summary>
    private const string ReservedNames = "ReservedNames";

    public DefaultPropertyGroupFacade(EPiServer.DataAbstraction.ITabDefinitionRepository tabDefinitionRepository, EPiServer.DataAbstraction.GroupDefinitionRepository groupDefinitionRepository, PropertyGroupMapper mapper)
    {
        _tabDefinitionRepository = tabDefinitionRepository;
        _groupDefinitionRepository = groupDefinitionRepository;
        _mapper = mapper;
    }

    /// <summary>
    /// Every repository call is synchronous, so the result is always a completed task and the token
    /// is not observed. The key must not be null, because its Length is read.
    /// </summary>
    public Task<PropertyGroup?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        // Validate key length before hitting the repository
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            return Task.FromResult<PropertyGroup?>(null);
        }

        // Tab definitions (EPiServer CMS) are the primary source in this CMS
        var tabDefinition = _tabDefinitionRepository.Load(_mapper.MapToInternalKey(key));
        if (tabDefinition is not null)
        {
            return Task.FromResult<PropertyGroup?>(_mapper.MapToPublic(tabDefinition));
        }

        // Fall through to typed group definitions
        var groupDefinition = _groupDefinitionRepository.Load(key);
        if (groupDefinition is not null)
        {
            return Task.FromResult<PropertyGroup?>(_mapper.MapToPublic(groupDefinition));
        }

        return Task.FromResult<PropertyGroup?>(null);
    }

    public Task<IPagedEnumerable<PropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        // A non-system tab whose name is itself a public key in PublicToInternalMapping is left
        // out of the list.
        var tabDefinitions = _tabDefinitionRepository.List()
            .Where(NotConflicting)
            .Select(_mapper.MapToPublic);
        var groupDefinitions = _groupDefinitionRepository.List()
            .Select(_mapper.MapToPublic);

        // UnionBy keeps the first item for each key, and tab entries come first, so a group
        // definition sharing a tab's public key is dropped. Keys are compared case-sensitively.
        var tabGroups = tabDefinitions.UnionBy(groupDefinitions, p => p.Key).ToList();

        // Normalise "DEFAULT" → "" so callers can filter using the canonical API source value.
        var sourceFilter = options.Sources
            .Select(x => StringComparer.OrdinalIgnoreCase.Equals(x, "DEFAULT") ? "" : x)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // No sources means no filtering. For example, ["DEFAULT", "x"] becomes {"", "x"}, and only
        // groups whose Source is "" or "x" (any casing) remain.
        if (sourceFilter.Count > 0)
        {
            tabGroups.RemoveAll(x => !sourceFilter.Contains(x.Source));
        }

        // Every match is returned in one page. totalItems is the real count, and the page size is
        // a fixed 10000.
        return Task.FromResult(PagedEnumerable.Create(tabGroups, pageIndex: 0, pageSize: 10000, totalItems: tabGroups.Count));
    }

    private bool NotConflicting(EPiServer.DataAbstraction.TabDefinition definition)
    {
        // System tabs are always kept, whatever their name.
        return definition.IsSystemTab || !PropertyGroupMapper.PublicToInternalMapping.ContainsKey(definition.Name);
    }

    private bool IsTypedGroup(string key)
    {
        return _groupDefinitionRepository.Load(key) is not null;
    }

    public async Task CreateAsync(CreateCommandContext<PropertyGroup> context, CancellationToken cancellationToken = default)
    {
        var groupKey = context.Input.Key;

        // Validation runs before the typed-group check, so invalid input reports validation errors
        // even when the key is already taken.
        if (!context.ValidateModel())
        {
            return;
        }

        if (IsTypedGroup(groupKey))
        {
            context.ConflictingResource($"A property group with the key '{groupKey}' already exists. This group was deployed to the server and must be removed before a new property group using this key can be created.");
            return;
        }

        // Passing null as the existing value makes the mapper build a new tab definition from the
        // input.
        var tabDefinition = _mapper.MapToInternal(context.Input, null);

        try
        {
            _tabDefinitionRepository.Save(tabDefinition);
        }
        catch (EPiServer.DataAbstraction.ConflictingResourceException)
        {
            // The message reports the key as reserved when it appears among the keys of
            // InternalToPublicMapping, and as a duplicate otherwise.
            string conflictMessage = PropertyGroupMapper.InternalToPublicMapping.ContainsKey(groupKey)
                ? $"The property group '{groupKey}' is reserved and cannot be used."
                : $"A property group with the key '{groupKey}' already exists.";
            context.ConflictingResource(conflictMessage);
            return;
        }

        if (context.ReturnRepresentation)
        {
            // The result is reloaded through GetAsync, using the saved name mapped back to a
            // public key, so it has the same shape as a normal read.
            context.Result = await GetAsync(_mapper.MapToPublicKey(tabDefinition.Name), cancellationToken);
        }
    }

    /// <summary>
    /// Each group is handled on its own: a failure is recorded against its key and the loop
    /// continues. ImportCount counts only saved groups, so five inputs with one blank key and one
    /// typed group give 3 if the rest save.
    /// </summary>
    public Task ImportAsync(Manifests.ManifestSectionImportContext<PropertyGroup> context, CancellationToken cancellationToken = default)
    {
        foreach (var group in context.Input)
        {
            if (string.IsNullOrWhiteSpace(group.Key))
            {
                context.AddError("Property group key cannot be null or empty.");
                continue;
            }

            if (!context.TryValidate(group))
            {
                continue;
            }

            if (IsTypedGroup(group.Key))
            {
                context.AddError($"The property group key '{group.Key}' refers to a property group registered using a model deployed to the server and can only be updated by modifying this model.");
                continue;
            }

            // When a tab already exists, the update starts from its writable clone; when none
            // exists, a new tab is created.
            var existingTabDefinition = _tabDefinitionRepository.Load(_mapper.MapToInternalKey(group.Key));

            // A missing tab counts as non-system and falls through to create.
            if (existingTabDefinition?.IsSystemTab ?? false)
            {
                context.AddError($"The key '{group.Key}' refers to a system property group. System property groups are read-only and cannot be modified.", group.Key);
                continue;
            }

            try
            {
                var tabDefinition = _mapper.MapToInternal(group, existingTabDefinition?.CreateWritableClone());
                _tabDefinitionRepository.Save(tabDefinition);
            }
            catch (EPiServer.DataAbstraction.ConflictingResourceException ex)
            {
                // Unlike CreateAsync, import decides "reserved" from the exception's data rather
                // than from the mapping table.
                string conflictMessage = ex.Data.Contains(ReservedNames)
                    ? $"The property group '{group.Key}' is reserved and cannot be used."
                    : $"A property group with the key '{group.Key}' already exists.";
                context.AddError(conflictMessage, group.Key);
                continue;
            }
            catch (Exception ex)
            {
                // Any other failure records its message for this key, and the import goes on with
                // the next group.
                context.AddError(ex.Message, group.Key);
                continue;
            }

            context.ImportCount++;
        }

        return Task.CompletedTask;
    }

    public async Task PatchAsync(PatchCommandContext<PropertyGroup> context, CancellationToken cancellationToken = default)
    {
        // Patched only exists after ApplyPatch, so the precondition check comes first and the
        // restricted-resource and model checks run on the patched value.
        context.Existing = await GetAsync(context.Key, cancellationToken);

        if (context.Existing is null)
        {
            context.NotFound();
            return;
        }

        if (!context.CheckPrecondition())
        {
            return;
        }

        context.ApplyPatch();

        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        if (!context.ValidateModel())
        {
            return;
        }

        // If the group was found only among group definitions, this load returns null and the
        // patch saves a new tab definition instead.
        var existingTabDefinition = _tabDefinitionRepository.Load(_mapper.MapToInternalKey(context.Key));

        var tabDefinition = _mapper.MapToInternal(context.Patched, existingTabDefinition?.CreateWritableClone());

        _tabDefinitionRepository.Save(tabDefinition);

        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(context.Key, cancellationToken);
        }
    }

    public void ExtendedPatchValidation(PatchCommandContext<PropertyGroup> context)
    {
        // This assumes PatchAsync has already set Existing. Any change to Source, ignoring case,
        // is reported as a read-only error on "source".
        if (!string.Equals(context.Existing!.Source, context.Patched.Source, StringComparison.OrdinalIgnoreCase))
        {
            context.AddReadOnlyError(nameof(PropertyGroup.Source).ToLower());
        }
    }

    public async Task DeleteAsync(DeleteCommandContext<PropertyGroup> context, CancellationToken cancellationToken = default)
    {
        // Result holds the current group before any check. The restricted-resource check runs
        // before the precondition, the reverse of PatchAsync's order.
        context.Result = await GetAsync(context.Key, cancellationToken);

        if (context.Result is null)
        {
            context.NotFound();
            return;
        }

        if (!context.ValidateRestrictedResource())
        {
            return;
        }

        if (!context.CheckPrecondition())
        {
            return;
        }

        // The delete always targets a tab under the mapped key, even when the lookup above found
        // the group among group definitions.
        _tabDefinitionRepository.Delete(_mapper.MapToInternalKey(context.Key));
    }
}

/// <summary>
/// Sources is never null: the constructor turns null into an empty list, and the init setter throws
/// on null.
/// </summary>
internal partial record ListPropertyGroupOptions
{
    /// <summary>
    /// Shared instance with no source filter.
    /// </summary>
    public static readonly ListPropertyGroupOptions Default = new ListPropertyGroupOptions(Sources: null);
    private readonly IEnumerable<string> _sources;

    public ListPropertyGroupOptions(IEnumerable<string>? Sources = null)
    {
        _sources = Sources ?? [];
    }

    public IEnumerable<string> Sources
    {
        get => _sources;
        init => _sources = value ?? throw new ArgumentNullException(nameof(value));
    }
}
