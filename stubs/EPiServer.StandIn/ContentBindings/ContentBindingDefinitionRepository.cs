/*
 * Stand-in for the CMS framework: keeps content binding definitions in memory by key, ignoring
 * case. Saving stamps the definition and refuses property bindings that name a binding definition
 * that does not exist, or that bind properties of different types. Deleting refuses a definition
 * that content is still bound through.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Extensions.Internal;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ContentBindings;

public sealed class ContentBindingDefinitionRepository : IContentBindingDefinitionRepository
{
    private readonly object _lock = new();
    /// <summary>
    /// Definitions live only in this dictionary, so they are lost when the instance goes away,
    /// unlike the CMS repository, which keeps saved definitions across application restarts.
    /// </summary>
    private readonly Dictionary<string, ContentBindingDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase);
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;

    /// <summary>
    /// The content and property stores are resolved on use, since they may depend on this one.
    /// </summary>
    public ContentBindingDefinitionRepository(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public Task<ContentBindingDefinition?> GetAsync(string key, CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult(_definitions.TryGetValue(key, out var definition) ? definition.Copy() : null);
    }

    public Task<IEnumerable<ContentBindingDefinition>> ListAsync(CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult<IEnumerable<ContentBindingDefinition>>(_definitions.Values.Select(d => d.Copy()).ToList());
    }

    public Task<ContentBindingDefinition> SaveAsync(ContentBindingDefinition definition, CancellationToken cancellationToken)
    {
        Validate(definition);
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            var existing = _definitions.GetValueOrDefault(definition.Key);
            var stored = definition.Copy();
            stored.Created = existing?.Created ?? now;
            stored.CreatedBy = existing is null ? user : existing.CreatedBy;
            stored.Saved = now;
            stored.SavedBy = user;
            _definitions[stored.Key] = stored;
            return Task.FromResult(stored.Copy());
        }
    }

    public Task<ContentBindingDefinition?> DeleteAsync(string key, CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            if (!_definitions.TryGetValue(key, out var existing))
                return Task.FromResult<ContentBindingDefinition?>(null);
        }

        var references = FindBoundContent(key);
        if (references.Count > 0)
            throw new DataAbstractionException($"The content binding definition '{key}' is in use.", references);

        lock (_lock)
        {
            _definitions.Remove(key, out var removed);
            return Task.FromResult(removed);
        }
    }

    private void Validate(ContentBindingDefinition definition)
    {
        var errors = new List<ValidationResult>();
        var propertyDefinitions = _services.GetRequiredService<IPropertyDefinitionRepository>();
        for (int i = 0; i < definition.PropertyBindingDefinitions.Count; i++)
        {
            var binding = definition.PropertyBindingDefinitions[i];
            if (binding.DefinitionKey is not null)
            {
                bool known;
                lock (_lock)
                    known = _definitions.ContainsKey(binding.DefinitionKey);
                if (!known)
                    errors.Add(new ValidationResult($"The content binding definition '{binding.DefinitionKey}' does not exist.", [$"PropertyBindingDefinitions[{i}].Binding"]));
                continue;
            }

            var source = propertyDefinitions.Load(Leaf(binding.SourcePropertyDefinition).PropertyDefinitionId);
            var target = propertyDefinitions.Load(Leaf(binding.TargetPropertyDefinition).PropertyDefinitionId);
            if (source?.Type is not null && target?.Type is not null
                && (source.Type.DefinitionType != target.Type.DefinitionType || source.Kind != target.Kind))
            {
                errors.Add(new ValidationResult($"The property '{target.Name}' is not compatible with the property '{source.Name}'.", [$"PropertyBindingDefinitions[{i}]"]));
            }
        }

        StandInValidation.ThrowIfAny(errors);
    }

    private static PropertyDefinitionReference Leaf(PropertyDefinitionReference reference)
    {
        while (reference.ItemProperty is not null)
            reference = reference.ItemProperty;
        return reference;
    }

    /// <summary>
    /// Walks the content tree from the root for items bound through the definition.
    /// </summary>
    private List<ReferenceInformation> FindBoundContent(string key)
    {
        var contentRepository = _services.GetRequiredService<IContentRepository>();
        var result = new List<ReferenceInformation>();
        var pending = new Stack<ContentReference>([ContentReference.RootPage]);
        while (pending.TryPop(out var parent))
        {
            foreach (var content in contentRepository.GetChildren<IContent>(parent, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }))
            {
                var link = content.ContentLink.ToReferenceWithoutVersion();
                if (content is IContentBindable { Binding: { } binding }
                    && string.Equals(binding.BindingDefinitionKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(new ReferenceInformation(link));
                }

                pending.Push(link);
            }
        }

        return result;
    }
}
