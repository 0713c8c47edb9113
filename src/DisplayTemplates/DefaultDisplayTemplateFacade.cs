/*
 * Creates, reads, lists, patches, deletes and imports display templates by mapping public
 * DisplayTemplate models onto the CMS display template repository. Keys are plain strings of 1 to
 * 255 characters. Unlike locales, a missing key on create is replaced by a generated one, and
 * imports update existing templates or add new ones. Results after writes are re-read through
 * GetAsync.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using DisplayTemplate = Dalnonix.Cms.Contracts.V1.Content.DisplayTemplate;

namespace Dalnonix.Cms.Service.V1.Content.DisplayTemplates;


internal class DefaultDisplayTemplateFacade : IDisplayTemplateFacade
{
    private IDisplayTemplateRepository _repository;
    private DisplayTemplateMapper _mapper;
    private const int KeyMaxLength = 255;

    public DefaultDisplayTemplateFacade(
        IDisplayTemplateRepository repository,
        DisplayTemplateMapper mapper)
    {
        _repository = repository;
        _mapper = mapper;
    }

    public Task<DisplayTemplate?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Short-circuit keys exceeding schema limits
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            return Task.FromResult<DisplayTemplate?>(null);
        }

        var displayTemplate = _repository.Load(key);
        return displayTemplate is null
            ? Task.FromResult<DisplayTemplate?>(null)
            : Task.FromResult<DisplayTemplate?>(_mapper.MapToPublic(displayTemplate));
    }

    public Task<IPagedEnumerable<DisplayTemplate>> ListAsync(
        ListOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ThrowIfNullOrInvalid();

        // Paging is left to the SlicePage overload that takes the options.
        return Task.FromResult(
            _repository.List()
                .Select(_mapper.MapToPublic)
                .SlicePage(options));
    }

    public async Task CreateAsync(CreateCommandContext<DisplayTemplate> context, CancellationToken cancellationToken = default)
    {
        var key = context.Input.Key;

        // The generated key is written only to Input; the local key stays empty, so the duplicate
        // check below is skipped for generated keys, while ValidateModel sees the new key.
        if (string.IsNullOrEmpty(key))
        {
            context.Input.Key = ResourceKey.New();
        }

        if (!context.ValidateModel())
        {
            return;
        }

        if (!string.IsNullOrEmpty(key) && _repository.Load(key) is not null)
        {
            context.ConflictingResource($"A display template with the key '{key}' already exists.");
            return;
        }

        // Unlike the locale facade, exceptions from Save are not caught here and propagate to the
        // caller.
        var template = _mapper.MapToInternal(context.Input);
        _repository.Save(template);

        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(template.Key, cancellationToken);
        }
    }

    public async Task ImportAsync(
        ManifestSectionImportContext<DisplayTemplate> context,
        CancellationToken cancellationToken = default)
    {
        // Each entry is mapped onto a writable clone of the stored template, or with null when
        // none exists. Any exception from mapping or saving is recorded against the entry's key
        // and the loop moves on, so ImportCount counts only saved entries.
        foreach (var input in context.Input)
        {
            if (string.IsNullOrWhiteSpace(input.Key))
            {
                context.AddError("Display template key cannot be null or empty.");
                continue;
            }

            if (context.TryValidate(input) is false)
            {
                continue;
            }

            var displayTemplate = _repository.Load(input.Key);
            try
            {
                var template = _mapper.MapToInternal(input, displayTemplate?.CreateWritableClone());
                _repository.Save(template);
                context.ImportCount++;
            }
            catch (Exception ex)
            {
                context.AddError(ex.Message, input.Key);
            }
        }
    }

    public async Task PatchAsync(PatchCommandContext<DisplayTemplate> context, CancellationToken cancellationToken = default)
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

        // The null-forgiving load relies on GetAsync having found the template just before; the
        // patched model is mapped over a writable clone and saved without conflict handling.
        var displayTemplate = _repository.Load(context.Key)!;
        displayTemplate = _mapper.MapToInternal(context.Patched, displayTemplate.CreateWritableClone());
        _repository.Save(displayTemplate);

        if (context.ReturnRepresentation)
        {
            context.Result = await GetAsync(context.Key, cancellationToken);
        }
    }

    public async Task DeleteAsync(DeleteCommandContext<DisplayTemplate> context, CancellationToken cancellationToken = default)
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

        // Result already holds the template as it was before deletion, so that is what the caller
        // gets back.
        _repository.Delete(context.Key);
    }
}
