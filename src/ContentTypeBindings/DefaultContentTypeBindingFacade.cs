/*
 * Implements create, get, list, patch and delete for content type bindings on top of the CMS
 * binding definition repository. Create and patch validate the public model and then share one
 * path that maps it to an internal definition and saves it. That path turns mapping exceptions
 * into model errors and save-time validation failures into per-field errors plus a 400 problem.
 * Delete and patch first load the binding through GetAsync and answer not found before they check
 * preconditions. Failures are recorded on the operation context instead of thrown.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.ContentBindings;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Content.Problems;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;

internal partial class DefaultContentTypeBindingFacade : IContentTypeBindingFacade
{
    private readonly ContentTypeBindingMapper _contentTypeBindingMapper;
    private readonly IContentBindingDefinitionRepository _epiContentTypeBindingRepository;
    private readonly IPropertyDefinitionRepository _epiPropertyDefinitionRepository;
    private readonly ContentReferenceMapper _contentReferenceMapper;
    /// <summary>
    /// Keys longer than this, or empty, are treated as not found by GetAsync without querying the
    /// repository.
    /// </summary>
    private const int KeyMaxLength = 50;

    public DefaultContentTypeBindingFacade(ContentTypeBindingMapper contentTypeBindingMapper,
        IContentBindingDefinitionRepository epiContentTypeBindingRepository,
        IPropertyDefinitionRepository epiPropertyDefinitionRepository,
        ContentReferenceMapper contentReferenceMapper
        )
    {
        _contentTypeBindingMapper = contentTypeBindingMapper;
        _epiContentTypeBindingRepository = epiContentTypeBindingRepository;
        _epiPropertyDefinitionRepository = epiPropertyDefinitionRepository;
        _contentReferenceMapper = contentReferenceMapper;
    }

    /// <summary>
    /// Matches validation property names such as PropertyBindingDefinitions[2] or
    /// PropertyBindingDefinitions[2].Binding. Group 1 holds the index ("2"), and group 2 holds any
    /// suffix up to the first apostrophe (".Binding").
    /// </summary>
    [GeneratedRegex(@"PropertyBindingDefinitions\[(\d+)\]([^']+)?", RegexOptions.Compiled)]
    internal static partial Regex DefinitionPattern();

    public async Task CreateAsync(CreateCommandContext<ContentTypeBinding> context, CancellationToken cancellationToken = default)
    {
        // The key as sent is kept, so the conflict check below runs only for a key the caller
        // supplied, never for a generated one.
        var key = context.Input.Key;
        if (string.IsNullOrEmpty(key))
        {
            // The key is generated before validation, so the validated model already has one.
            context.Input.Key = ResourceKey.New();
        }

        if (!context.ValidateModel())
        {
            return;
        }

        if (!string.IsNullOrEmpty(key) && await _epiContentTypeBindingRepository.GetAsync(key, cancellationToken) != null)
        {
            context.ConflictingResource($"A content type binding with the key '{key}' already exists.");
            return;
        }

        context.Result = await MapToInternalAndSaveAsync(context, context.Input, cancellationToken);
    }

    public async Task DeleteAsync(DeleteCommandContext<ContentTypeBinding> context, CancellationToken cancellationToken = default)
    {
        // Result holds the existing representation from here on. When ReturnRepresentation is
        // false it stays as that pre-delete state.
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

        try
        {
            var deletedContentTypeBinding = await _epiContentTypeBindingRepository.DeleteAsync(context.Key, cancellationToken);
            // Null here means the binding disappeared between the lookup above and the delete.
            if (deletedContentTypeBinding is null)
            {
                context.NotFound();
                return;
            }

            if (context.ReturnRepresentation)
            {
                context.Result = _contentTypeBindingMapper.MapToPublic(deletedContentTypeBinding);
            }
        }
        catch (DataAbstractionException e)
        {
            // The exception parameters may list the referencing items; their owner ids are mapped
            // to public references for the detail. Without any, a generic message is used.
            var contentReferences = (e.Parameters as List<ReferenceInformation>)?.Select(x => x.OwnerID)
                .ToList();
            var detail = contentReferences is {Count: > 0}
                ? $"The content type binding with the key '{context.Key}' is in use by the following content items: {string.Join(", ", contentReferences.Select(_contentReferenceMapper.MapToPublic))}."
                : $"The content type binding with the key '{context.Key}' could not be deleted.";
            context.Problem("InvalidOperation", detail, Status400BadRequest);
        }
    }

    /// <summary>
    /// The key must not be null, because its Length is read first.
    /// </summary>
    public async Task<ContentTypeBinding?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        // null is returned when a key is not found to comply to the REST conventions
        return key.Length > KeyMaxLength || key.Length == 0
            ? null
            : await _epiContentTypeBindingRepository.GetAsync(key, cancellationToken) is {} epiContentTypeBinding
                ? _contentTypeBindingMapper.MapToPublic(epiContentTypeBinding)
                : null;
    }

    public async Task<IPagedEnumerable<ContentTypeBinding>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
    {
        // The repository returns every definition; the requested page is cut from that sequence
        // and only its items are mapped.
        ArgumentExceptionExtensions.ThrowIfNullOrInvalid(options);
        var epiContentTypeBindings = await _epiContentTypeBindingRepository.ListAsync(cancellationToken);
        return epiContentTypeBindings.SlicePage(options).Select(_contentTypeBindingMapper.MapToPublic);
    }

    public async Task PatchAsync(PatchCommandContext<ContentTypeBinding> context, CancellationToken cancellationToken = default)
    {
        // The order matters: existing is loaded, the precondition is checked, the patch is
        // applied, and the patched model is validated again, because a patch can break rules that
        // the stored binding met.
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

        context.Result = await MapToInternalAndSaveAsync(context, context.Patched, cancellationToken);
    }

    /// <summary>
    /// Returns the saved binding in public form, or null after recording errors on the context; the
    /// callers assign that null to Result.
    /// </summary>
    private async Task<ContentTypeBinding?> MapToInternalAndSaveAsync(OperationContext context, ContentTypeBinding contentTypeBinding,
        CancellationToken cancellationToken)
    {
        ContentBindingDefinition epiContentTypeBinding;

        try
        {
            epiContentTypeBinding = _contentTypeBindingMapper.MapToInternal(contentTypeBinding);
        }
        catch (InvalidContentTypeException e) when (!string.IsNullOrEmpty(e.Source))
        {
            context.AddModelError(e.Message, e.Source);
            return null;
        }
        catch (InvalidPropertyReferenceException e) when (!string.IsNullOrEmpty(e.Source))
        {
            context.AddModelError(e.Message, e.Source);
            return null;
        }

        try
        {
            epiContentTypeBinding = await _epiContentTypeBindingRepository.SaveAsync(epiContentTypeBinding, cancellationToken);
        }
        catch (ValidationException e)
        {
            // Each validation error becomes a field error, and the whole exception message becomes
            // the problem detail below.
            var validationErrors = e.ExtractValidationErrors();
            foreach (var error in validationErrors)
            {
                var path = error.PropertyName;
                var message = error.ErrorMessage;

                if (DefinitionPattern().Match(path ?? string.Empty) is {Success: true} match)
                {
                    // A matched path is rewritten to the public propertyMappings path; the raw
                    // path is kept when GetPath returns null.
                    path = GetPath(match, epiContentTypeBinding, out var definitions) ?? path;
                    // With no suffix the error concerns the property pair itself, so its message
                    // is replaced by one naming the target and source properties, for example
                    // 'Title' and 'Heading'.
                    if (string.IsNullOrEmpty(match.Groups[2].Value))
                    {
                        message = $"The property '{definitions.target?.Name}' is not compatible with the property '{definitions.source?.Name}'.";
                    }
                }

                // Errors without a property name are left out of the field list.
                if (path is not null)
                {
                    context.AddError(message, path);
                }
            }

            context.Problem("InvalidModel", e.Message, Status400BadRequest);
            return null;
        }

        return _contentTypeBindingMapper.MapToPublic(epiContentTypeBinding);
    }

    /// <summary>
    /// Looks up group 1's index in the definition's property bindings and loads both property
    /// definitions. For PropertyBindingDefinitions[1].X with a target named Title the result is
    /// propertyMappings.Title.binding, and without a suffix it is propertyMappings.Title. An index
    /// that is out of range or too large for int returns null, leaving both definitions null.
    /// </summary>
    private string? GetPath(Match match, ContentBindingDefinition epiContentTypeBinding,
        out (PropertyDefinition? target, PropertyDefinition? source) definitions)
    {
        definitions = (null, null);
        if (int.TryParse(match.Groups[1].Value, out var index) &&
            index < epiContentTypeBinding.PropertyBindingDefinitions.Count)
        {
            var postFix = !string.IsNullOrEmpty(match.Groups[2].Value) ? ".binding" : string.Empty;
            var propertyDefinitionMapping = epiContentTypeBinding.PropertyBindingDefinitions[index];
            definitions.target = _epiPropertyDefinitionRepository.Load(propertyDefinitionMapping.TargetPropertyDefinition.PropertyDefinitionId);
            definitions.source = _epiPropertyDefinitionRepository.Load(propertyDefinitionMapping.SourcePropertyDefinition.PropertyDefinitionId);
            return !string.IsNullOrEmpty(postFix) ? $"propertyMappings.{definitions.target?.Name}{postFix}" : $"propertyMappings.{definitions.target?.Name}";
        }
        return null;
    }
}
