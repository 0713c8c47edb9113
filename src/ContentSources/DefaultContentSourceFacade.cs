/*
 * Implements content source operations by converting between the public ContentSource and the
 * internal ContentSourceModel with the mapper, and persisting through the repository. Create and
 * patch validate the public model, map it, save it and, when a representation is preferred, fill
 * the result. Failures are written into the command context instead of thrown. Validation errors
 * from saving are rewritten through one lookup table, so property paths and quoted names use
 * public field names. Delete and patch look up through GetAsync, so its key length rule applies to
 * them.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;
using EPiServer.ContentSources;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Service.V1.Content.Problems;

namespace Dalnonix.Cms.Service.V1.Content.ContentSources;

internal class DefaultContentSourceFacade(ContentSourceMapper mapper, IContentSourceModelRepository repository) : IContentSourceFacade
{
    private ContentSourceMapper _mapper = mapper;
    private IContentSourceModelRepository _repository = repository;

    private const int KeyMaxLength = 50;
    /// <summary>
    /// Internal property names mapped to public JSON paths, matched without regard to case; used
    /// both for error keys and for quoted names inside messages.
    /// </summary>
    private readonly Dictionary<string, string> _internalToPublicMappings =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Name", "displayName" },
            { "Id", "key" },
            { "ContentTypeBase", "baseType" },
            { "KeyFormat", "propertyMappings.keyFormat" }
        };
    
    public async Task CreateAsync(CreateCommandContext<ContentSource> context, CancellationToken cancellationToken = default)
    {
        // The client's key is kept in a local before a generated one is assigned, so the conflict
        // check below runs only for a key the client supplied.
        var key = context.Input.Key;
        if (string.IsNullOrEmpty(key))
        {
            context.Input.Key = ResourceKey.New();
        }

        // Validation runs after the key is filled in, so an omitted key is never reported as a
        // validation error.
        if (!context.ValidateModel()) return;

        if (!string.IsNullOrEmpty(key) && await _repository.GetAsync(key, cancellationToken) != null)
        {
            context.ConflictingResource("A content source with the key '" + key + "' already exists.");
            return;
        }

        try
        {
            var mappingContext = ModelMapping.MappingContext.Create<ContentSource, ContentSourceModel>(context, context.Input);
            if (!_mapper.MapToInternal(mappingContext) || mappingContext.Internal == null) return;

            var saved = await _repository.SaveAsync(mappingContext.Internal, ToSkipContentSourceValidation(context.SkipValidation), cancellationToken);

            if (context.ReturnRepresentation)
            {
                context.Result = _mapper.MapToPublic(saved);
            }
        }
        catch (ValidationException ex)
        {
            // Each error is reported under its public path, e.g. property Name with message
            // "'Name' is required" becomes key displayName with message "'displayName' is
            // required".
            foreach (var validationError in ex.ExtractValidationErrors())
            {
                var publicKey = TransformKeyToPublic(validationError.PropertyName);
                context.AddModelError(
                    TransformMessageToPublic(validationError.ErrorMessage), publicKey);
            }
        }
        catch (Exception ex) when (ex is InvalidContentTypeBaseException or InvalidContentBaseTypeException)
        {
            context.AddModelError(
                ex.Message,
                "baseType");
        }
    }

    public async Task DeleteAsync(DeleteCommandContext<ContentSource> context, CancellationToken cancellationToken = default)
    {
        // Result is filled before deleting, so the removed representation can still be returned
        // once the entry is gone.
        context.Result = await GetAsync(context.Key, cancellationToken);

        if (context.Result == null)
        {
            context.NotFound();
            return;
        }

        // Order matters: a missing key yields not found first, then a failed precondition stops
        // the request, and only then is the system-entry check applied.
        if (!context.CheckPrecondition()) return;

        if (SystemContentSources.Restricted.Contains(context.Key))
        {
            context.Problem("RestrictedResource", $"The key '{context.Key}' refers to a system resource. System resources are read-only and cannot be deleted.", 400);
            return;
        }

        try
        {
            await _repository.DeleteAsync(context.Key, cancellationToken);
        }
        catch (EPiServer.DataAbstraction.ContentTypeUsageException ex)
        {
            // A content type still in use blocks deletion; this becomes a dependency conflict
            // naming that type, or naming nothing if the exception carries no type.
            context.DependencyConflict(
                $"The content source cannot be deleted. The underlying content type '{ex.ContentType?.Name}' is in use.");
        }
    }
    
    public async Task<ContentSource?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Empty keys and keys over 50 characters return null without a repository call, so callers
        // treat them as not found; a null key throws instead.
        if(key.Length > KeyMaxLength || key.Length == 0) return null;

        var contentSourceModel = await _repository.GetAsync(key, cancellationToken);
        return contentSourceModel == null ? null : _mapper.MapToPublic(contentSourceModel);
    }

    public async Task<IPagedEnumerable<ContentSource>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentExceptionExtensions.ThrowIfNullOrInvalid(options);

        var items = await _repository.ListAsync(cancellationToken);

        // Every source is loaded from the repository and the page is cut from that list in memory
        // before mapping.
        return items.SlicePage(options).Select(_mapper.MapToPublic);
    }

    public async Task PatchAsync(PatchCommandContext<ContentSource> context, CancellationToken cancellationToken = default)
    {
        // Existing is the public model, so the patch is applied to the public shape and mapped
        // back to internal form before saving.
        context.Existing = await GetAsync(context.Key, cancellationToken);

        if (context.Existing == null)
        {
            context.NotFound();
            return;
        }

        if(!context.CheckPrecondition()) return;
        context.ApplyPatch();

        if (!context.ValidateModel()) return;

        var mappingContext =
            ModelMapping.MappingContext.Create<ContentSource, ContentSourceModel>(context, context.Patched);
        // Unlike CreateAsync, mapping runs outside the try block, so only the save can raise the
        // errors caught below.
        if (!_mapper.MapToInternal(mappingContext) || mappingContext.Internal == null) return;

        try
        {
            await _repository
                .SaveAsync(mappingContext.Internal, ToSkipContentSourceValidation(context.SkipValidation), cancellationToken);

        }
        catch (ValidationException ex)
        {
            foreach (var validationError in ex.ExtractValidationErrors())
            {
                var publicKey =  TransformKeyToPublic(validationError.PropertyName);
                context.AddModelError(
                    TransformMessageToPublic(validationError.ErrorMessage), publicKey);
            }

            return;
        }
        catch (Exception ex) when (ex is InvalidContentTypeBaseException or InvalidContentBaseTypeException)
        {
            context.AddModelError(
                ex.Message,
                "baseType");

            return;
        }
        
        // After a successful save the representation is read back through GetAsync rather than
        // taken from the patched input.
        if (context.ReturnRepresentation) context.Result = await GetAsync(context.Key, cancellationToken);
    }
    
    
    /// <summary>
    /// Only the KeyFormat flag is carried over; any other SkipValidation value maps to None.
    /// </summary>
    private static SkipContentSourceValidation ToSkipContentSourceValidation(SkipValidation skipValidation)
    {
        if (skipValidation.HasFlag(SkipValidation.KeyFormat)) return SkipContentSourceValidation.KeyFormat;
        return SkipContentSourceValidation.None;
    }
    
    /// <summary>
    /// Splits a dotted path, replaces each segment found in the table and camel-cases the rest,
    /// e.g. ContentTypeBase.Name becomes baseType.displayName and Options.MaxItems becomes
    /// options.maxItems.
    /// </summary>
    private string TransformKeyToPublic(string key)
    {
        var builder = new StringBuilder();
        var parts = key.Split('.');
        for (var i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            if (_internalToPublicMappings.TryGetValue(part, out var mappedPart))
            {
                builder.Append(mappedPart);
            }
            else
            {
                builder.Append(JsonNamingPolicy.CamelCase.ConvertName(part));
            }

            if (i < parts.Length - 1)
            {
                builder.Append('.');
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Replaces only names wrapped in single quotes, so an unquoted Name is left as is; a null
    /// message yields an empty string.
    /// </summary>
    private string TransformMessageToPublic(string message)
    {
        foreach (var (key, value) in _internalToPublicMappings)
        {
            // Replace internal name with public name in the message text
            message = message?.Replace($"'{key}'", $"'{value}'");
        }
        return message ?? "";
    }
}
