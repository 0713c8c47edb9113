/*
 * Serves changesets by mapping EPiServer projects from ProjectRepository to the public Changeset
 * model and back. Reads go through GetAsync, and the create, patch and delete paths also call it
 * to load or return the stored representation. Writes follow a fixed order: fill and trim the
 * input, validate it, check for conflicts or preconditions, map it to a Project, then save.
 * Repository ValidationExceptions are turned into model errors keyed by public property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.DataAbstraction;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal class DefaultChangesetFacade : IChangesetFacade
{
    /// <summary>
    /// Keys outside 1 to 255 characters are answered as not found without asking the repository.
    /// </summary>
    private const int KeyMaxLength = 255;

    /// <summary>
    /// Renames repository member names in validation errors to public names, matched
    /// case-insensitively; unmapped names pass through unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> InternalToPublicPropertyNameMappings =
        new(StringComparer.OrdinalIgnoreCase)
        {
            { "Alias", "Key" },
            { "Name", "DisplayName" }
        };

    private ProjectRepository _projectRepository;

    public DefaultChangesetFacade(ProjectRepository projectRepository)
    {
        _projectRepository = projectRepository;
    }

    public Task<Changeset?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // For example, an empty key or a 256-character key returns null straight away.
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            return Task.FromResult<Changeset?>(null);
        }

        var project = _projectRepository.Get(key);
        if (project is null)
        {
            return Task.FromResult<Changeset?>(null);
        }

        return Task.FromResult<Changeset?>(ChangesetMapper.MapToPublic(project));
    }

    public Task<IPagedEnumerable<Changeset>> ListAsync(
        ListChangesetOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ThrowIfNullOrInvalid();

        var result = _projectRepository
            .List()
            .Select(ChangesetMapper.MapToPublic)
            .ToList();

        // The source name DEFAULT, in any case, is turned into an empty source so it matches
        // changesets stored with an empty Source; an empty filter keeps every changeset.
        var sourceFilter = options.Sources
            .Select(x => string.Equals(x, "DEFAULT", StringComparison.OrdinalIgnoreCase) ? string.Empty : x!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (sourceFilter.Count > 0)
        {
            result.RemoveAll(x => !sourceFilter.Contains(x.Source));
        }

        // Filtering runs on the full list before paging, so page counts reflect only the matching
        // changesets.
        var paged = result.SlicePage(options);
        return Task.FromResult(paged);
    }

    public async Task CreateAsync(CreateCommandContext<Changeset> context, CancellationToken cancellationToken = default)
    {
        // A key is generated when none is given, before trimming and validation, so validation
        // always sees a key; only a caller-supplied key is checked for duplicates.
        var keyWasProvided = !string.IsNullOrEmpty(context.Input.Key);
        if (!keyWasProvided)
        {
            context.Input.Key = ResourceKey.New();
        }

        // Trimming runs before validation, so a name of only spaces is validated as empty.
        TrimInput(context.Input);

        if (!context.ValidateModel())
        {
            return;
        }

        if (keyWasProvided && _projectRepository.Get(context.Input.Key) is not null)
        {
            context.ConflictingResource($"A changeset with the key '{context.Input.Key}' already exists.");
            return;
        }

        var internalChangeset = ChangesetMapper.MapToInternal(context.Input);

        try
        {
            _projectRepository.Save(internalChangeset);
        }
        catch (ValidationException ex)
        {
            MapValidationException(ex, context);
            return;
        }

        if (context.ReturnRepresentation)
        {
            // Reloads through GetAsync so the returned body reflects what was stored.
            context.Result = await GetAsync(internalChangeset.Alias!, cancellationToken);
        }
    }

    public async Task PatchAsync(PatchCommandContext<Changeset> context, CancellationToken cancellationToken = default)
    {
        // The existing representation is loaded first because both the precondition check and the
        // patch work against it.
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

        TrimInput(context.Patched);

        if (!context.ValidateModel())
        {
            return;
        }

        // The patched values are copied onto a writable clone, because the project returned by the
        // repository is read-only.
        var internalChangeset = _projectRepository
            .Get(context.Key)
            .CreateWritableClone();
        ChangesetMapper.MapToInternal(context.Patched, internalChangeset);

        try
        {
            _projectRepository.Save(internalChangeset);
        }
        catch (ValidationException ex)
        {
            MapValidationException(ex, context);
            return;
        }

        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(context.Key, cancellationToken);
        }
    }

    public void ExtendedPatchValidation(PatchCommandContext<Changeset> context)
    {
        // Source cannot change through a patch; the comparison ignores case, so DEFAULT against
        // default passes, and two null sources count as equal.
        if (!string.Equals(context.Existing?.Source, context.Patched?.Source, StringComparison.OrdinalIgnoreCase))
        {
            context.AddReadOnlyError("source");
        }
    }

    public async Task DeleteAsync(DeleteCommandContext<Changeset> context, CancellationToken cancellationToken = default)
    {
        // Result holds the changeset before deletion so it can still be returned after it is gone.
        context.Result = await GetAsync(context.Key, cancellationToken);
        if (context.Result is null)
        {
            context.NotFound();
            return;
        }

        if (!context.CheckPrecondition())
        {
            return;
        }

        _projectRepository.Delete(context.Key);
    }

    private static void TrimInput(Changeset changeset)
    {
        // A null display name becomes empty; for example, '  Q1  ' becomes 'Q1'.
        changeset.DisplayName = changeset.DisplayName?.Trim() ?? string.Empty;
    }

    private static void MapValidationException(ValidationException ex, OperationContext context)
    {
        var memberName = ex.ValidationResult.MemberNames.FirstOrDefault();
        var project = ex.Value as Project;

        // Alias and Name failures get a reserved-value message that quotes the rejected project
        // value; other failures keep the exception message.
        var message = memberName switch
        {
            "Alias" => $"The changeset key '{project?.Alias}' is reserved and cannot be used.",
            "Name" => $"The changeset display name '{project?.Name}' is reserved and cannot be used.",
            _ => ex.Message
        };

        // For example, an Alias failure is reported against Key and a Name failure against
        // DisplayName.
        if (memberName is not null && InternalToPublicPropertyNameMappings.TryGetValue(memberName, out var publicName))
        {
            memberName = publicName;
        }

        context.AddError(message, memberName, null, null);
    }
}
