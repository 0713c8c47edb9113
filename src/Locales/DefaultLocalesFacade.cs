/*
 * Creates, reads, lists, patches, deletes and imports site locales by mapping public Locale models
 * onto the CMS language branch store. Every write follows the same order: validate the input,
 * parse the key into a culture with TryGet, load or build a LanguageBranch, copy fields across
 * with LocaleMapper, then persist through SaveInternal. SaveInternal turns store conflicts and
 * failures into errors on the operation context. Reads all go through GetAsync, so the
 * representation returned after a write is re-read from the repository rather than echoed from the
 * input. Failures are recorded on the context instead of thrown, and each method returns as soon
 * as one is recorded.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Locales;

internal class DefaultLocalesFacade : ILocalesFacade
{
    private ILanguageBranchRepository _languageBranchRepository;
    private LocaleMapper _mapper;
    private IUrlSegmentGenerator _urlSegmentGenerator;

    public DefaultLocalesFacade(
        ILanguageBranchRepository languageBranchRepository,
        LocaleMapper mapper,
        IUrlSegmentGenerator urlSegmentGenerator)
    {
        _languageBranchRepository = languageBranchRepository;
        _mapper = mapper;
        _urlSegmentGenerator = urlSegmentGenerator;
    }

    public async Task CreateAsync(CreateCommandContext<Locale> context, CancellationToken cancellationToken = default)
    {
        var key = context.Input.Key;
        // The key is checked before ValidateModel so a missing key yields a single 'key' error,
        // and an empty key never reaches TryGet.
        if (string.IsNullOrEmpty(key))
        {
            context.AddModelError("The 'key' field is required.", "key");
            return;
        }

        if (!context.ValidateModel())
        {
            return;
        }

        // A key that TryGet rejects gets the BCP-47 message as a model error on 'key', not a
        // conflict.
        if (!key.TryGet(out var locale))
        {
            context.AddModelError(
                $"The provided locale '{key}' is invalid. Locale must be a valid IETF BCP-47 language tag.",
                "key");
            return;
        }

        // This early check gives a clear conflict for an existing key; SaveInternal still traps a
        // LanguageID conflict raised by the store itself.
        if (_languageBranchRepository.Load(locale) is not null)
        {
            context.ConflictingResource($"A locale with the key '{key}' already exists.");
            return;
        }

        // Mapping
        var languageBranch = new LanguageBranch(locale);
        _mapper.MapToInternal(context, context.Input, languageBranch);

        // Save & handle internal constraint exceptions
        if (!SaveInternal(context, languageBranch))
        {
            return;
        }

        // The result is read back through GetAsync so it reflects what the repository holds after
        // the save, not the raw input.
        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(key, cancellationToken);
        }
    }

    /// <summary>
    /// Persists a branch and returns false once an error has been recorded, so callers only need to
    /// stop on false. The route segment is checked with the URL segment generator before saving. A
    /// URLSegment conflict becomes a 'routeSegment' model error. EPiServerException and
    /// InvalidOperationException become a 400 InvalidOperation problem, and any other exception
    /// propagates to the caller.
    /// </summary>
    private bool SaveInternal(OperationContext context, LanguageBranch languageBranch)
    {
        if (!_urlSegmentGenerator.IsValid(languageBranch.URLSegment))
        {
            context.AddModelError(
                $"The route segment '{languageBranch.URLSegment}' is not valid.",
                "routeSegment");
            return false;
        }

        try
        {
            _languageBranchRepository.Save(languageBranch);
        }
        catch (ConflictingResourceException ex) when (ex.Member == nameof(LanguageBranch.LanguageID))
        {
            // Only a CommandContext<Locale> gets a conflict result; any other context receives the
            // duplicate as a 'key' model error, so an import can carry on with its next entry.
            if (context is CommandContext<Locale> cmdContext)
            {
                cmdContext.ConflictingResource(ex.Message);
            }
            else
            {
                context.AddModelError($"A locale with the key '{languageBranch.LanguageID}' already exists.",
                    "key");
            }

            return false;
        }
        catch (ConflictingResourceException ex) when (ex.Member == nameof(LanguageBranch.URLSegment))
        {
            context.AddModelError(
                $"The route segment '{languageBranch.URLSegment}' is already in use.",
                "routeSegment");
            return false;
        }
        catch (Exception ex) when (ex is EPiServerException or InvalidOperationException)
        {
            context.Problem("InvalidOperation", ex.Message, StatusCodes.Status400BadRequest);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads the public view first so the precondition check and the patch work against the current
    /// representation; the patched model is then validated and mapped onto a writable clone of the
    /// stored branch.
    /// </summary>
    public async Task PatchAsync(PatchCommandContext<Locale> context, CancellationToken cancellationToken = default)
    {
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

        if (!context.ValidateModel())
        {
            return;
        }

        // GetAsync already parsed this key and found the branch, so this and the reload below
        // report not found only if the branch vanished in between.
        if (!context.Key.TryGet(out var culture))
        {
            context.NotFound();
            return;
        }

        var lb = _languageBranchRepository.Load(culture);
        if (lb is null)
        {
            context.NotFound();
            return;
        }

        // Clone and map the changes over the target
        var writable = lb.CreateWritableClone();
        _mapper.MapToInternal(context, context.Patched, writable);

        // Persist with conflict trapping
        if (!SaveInternal(context, writable))
        {
            return;
        }

        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(context.Key, cancellationToken);
        }
    }

    /// <summary>
    /// Result is set before deleting, so a successful delete returns the locale as it was, and a
    /// failed delete leaves it set alongside the problem.
    /// </summary>
    public async Task DeleteAsync(DeleteCommandContext<Locale> context, CancellationToken cancellationToken = default)
    {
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

        if (!context.Key.TryGet(out var culture))
        {
            context.NotFound();
            return;
        }

        var languageBranch = _languageBranchRepository.Load(culture);
        if (languageBranch is null)
        {
            context.NotFound();
            return;
        }

        try
        {
            _languageBranchRepository.Delete(languageBranch.ID);
        }
        catch (LanguageBranchInUseException)
        {
            context.Problem(
                "DependencyConflict",
                $"Unable to delete locale '{context.Key}' because it is referenced by content.",
                StatusCodes.Status400BadRequest);
        }
        catch (EPiServerException ex)
        {
            context.Problem("InvalidOperation", ex.Message, StatusCodes.Status400BadRequest);
        }
    }

    /// <summary>
    /// Completes synchronously: a null key throws, while a key TryGet cannot parse returns null
    /// just like a missing branch, so callers treat both as not found.
    /// </summary>
    public Task<Locale?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        if (!key.TryGet(out var locale))
        {
            return Task.FromResult<Locale?>(null);
        }

        var lb = _languageBranchRepository.Load(locale);
        return Task.FromResult<Locale?>(lb is null ? null : _mapper.MapToPublic(lb));
    }

    /// <summary>
    /// Branches with an empty LanguageID are left out, and SlicePage pages and counts the branches
    /// that are left.
    /// </summary>
    public Task<IPagedEnumerable<Locale>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ThrowIfNullOrInvalid();

        var allBranches = _languageBranchRepository.ListAll();

        var data = allBranches
            .Where(l => !string.IsNullOrEmpty(l.LanguageID))
            .Select(_mapper.MapToPublic);

        return Task.FromResult(data.SlicePage(options));
    }

    /// <summary>
    /// Upserts each manifest entry independently: entries that fail are recorded and skipped,
    /// existing branches are updated through a writable clone and new ones are built, and
    /// ImportCount counts only entries that SaveInternal accepted. For example, three entries, one
    /// with a blank key and one with a route segment already in use, give one import and two
    /// errors.
    /// </summary>
    public async Task ImportAsync(
        ManifestSectionImportContext<Locale> context,
        CancellationToken cancellationToken = default)
    {
        foreach (var input in context.Input)
        {
            if (string.IsNullOrWhiteSpace(input.Key))
            {
                context.AddError("Locale key cannot be null or empty.");
                continue;
            }

            if (context.TryValidate(input) is false)
            {
                continue;
            }

            // 1. Clone existing language branch if it exists, otherwise initialize writable LanguageBranch
            var languageBranch = _languageBranchRepository.Load(input.Key)?.CreateWritableClone();
            if (languageBranch is null)
            {
                // Load takes the raw key string, so the key is parsed, and a parse failure
                // reported, only when a new branch has to be built.
                if (!input.Key.TryGet(out var locale))
                {
                    context.AddModelError(
                        $"The provided locale '{input.Key}' is invalid. Locale must be a valid IETF BCP-47 language tag.",
                        "key");
                    continue;
                }

                languageBranch = new LanguageBranch(locale);
            }

            // 2. Map over input properties
            _mapper.MapToInternal(context, input, languageBranch);

            // 3. Save & handle internal constraint exceptions
            if (SaveInternal(context, languageBranch))
            {
                context.ImportCount++;
            }
        }
    }
}
