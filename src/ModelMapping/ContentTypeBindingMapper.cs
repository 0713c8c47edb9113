/*
 * Converts content type bindings between the public contract, which names types and properties,
 * and the internal ContentBindingDefinition, which uses type GUIDs and property definition IDs.
 * Inbound, both type names are resolved first. Each mapping's key is then resolved against the
 * target type and its From value against the source type. A dotted path such as a block property
 * becomes a chain of PropertyDefinitionReference linked through ItemProperty. Outbound, types are
 * loaded by GUID and the dotted names are rebuilt by following that chain. Unknown types or
 * properties throw, with Source naming the request field where one is known.
 */
using EPiServer.ContentBindings;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Problems;
using System.Collections.Generic;
using System.Linq;
using ContentType = EPiServer.DataAbstraction.ContentType;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class ContentTypeBindingMapper
{
    /// <summary>
    /// Separates a block property from its inner property in a path such as
    /// 'SomeBlock.BlockProperty'.
    /// </summary>
    private const char PropertySeparator = '.';
    private EPiContentTypeLoader _contentTypeLoader;

    public ContentTypeBindingMapper(EPiContentTypeLoader contentTypeLoader)
    {
        _contentTypeLoader = contentTypeLoader;
    }

    public ContentBindingDefinition MapToInternal(Cms.Contracts.V1.Content.ContentTypeBinding contentTypeBinding)
    {
        // Source is set to "from" or "to" so the error points to the request field that named the
        // missing type.
        var sourceContentType = _contentTypeLoader.GetContentType(contentTypeBinding.From, true) ?? throw new InvalidContentTypeException($"There is no content type in CMS named '{contentTypeBinding.From}'.")
        {
            Source = "from"
        };
        var targetContentType = _contentTypeLoader.GetContentType(contentTypeBinding.To, true) ?? throw new InvalidContentTypeException($"There is no content type in CMS named '{contentTypeBinding.To}'.")
        {
            Source = "to"
        };

        // A blank or whitespace key is replaced with a newly generated ContentKey; any other
        // supplied key is kept.
        return new ContentBindingDefinition
        {
            Key = !string.IsNullOrWhiteSpace(contentTypeBinding.Key) ? contentTypeBinding.Key : ContentKey.New(),
            SourceContentType = sourceContentType.GUID,
            TargetContentType = targetContentType.GUID,
            PropertyBindingDefinitions = contentTypeBinding.PropertyMappings.Select(m => ToInternalPropertyMapping(sourceContentType, targetContentType, m)).ToList()
        };
    }

    /// <summary>
    /// Both types must still exist; a binding whose type GUID no longer resolves throws instead of
    /// returning a partial result.
    /// </summary>
    public ContentTypeBinding MapToPublic(ContentBindingDefinition contentBindingDefinition)
    {
        var sourceContentType =
            _contentTypeLoader.GetContentType(contentBindingDefinition.SourceContentType)
            ?? throw new InvalidContentTypeException($"There is no content type in CMS with id '{contentBindingDefinition.SourceContentType}'");
        var targetContentType =
            _contentTypeLoader.GetContentType(contentBindingDefinition.TargetContentType)
            ?? throw new InvalidContentTypeException($"There is no content type in CMS with id '{contentBindingDefinition.TargetContentType}'");


        // Missing created and saved timestamps become default values, and missing user names
        // become empty strings. PropertyMappings is keyed by target property path, so ToDictionary
        // throws if two definitions produce the same target path.
        return new ContentTypeBinding
        {
            Key = contentBindingDefinition.Key,
            From = sourceContentType.Name,
            To = targetContentType.Name,
            Created = contentBindingDefinition.Created ?? default,
            CreatedBy = contentBindingDefinition.CreatedBy ?? string.Empty,
            LastModified = contentBindingDefinition.Saved ?? default,
            LastModifiedBy = contentBindingDefinition.SavedBy ?? string.Empty,
            PropertyMappings = contentBindingDefinition.PropertyBindingDefinitions.Select(b => ToPublicPropertyMapping(sourceContentType, targetContentType, b)).ToDictionary(x => x.Key, x => x.Value)
        };
    }

    /// <summary>
    /// The dictionary key is the target property path and From is the source path, which is the
    /// inverse of ToInternalPropertyMapping. A null definition key is returned as an empty Binding.
    /// </summary>
    private KeyValuePair<string, PropertyMapping> ToPublicPropertyMapping(ContentType sourceContentType, ContentType targetContentType, PropertyBindingDefinition propertyBindingDefinition)
    {
        return new KeyValuePair<string, PropertyMapping>(
            GetPropertyName(propertyBindingDefinition.TargetPropertyDefinition, targetContentType),
            new PropertyMapping
            {
                From = GetPropertyName(propertyBindingDefinition.SourcePropertyDefinition, sourceContentType),
                Binding = propertyBindingDefinition.DefinitionKey ?? string.Empty
            });
    }

    /// <summary>
    /// The target is resolved from the mapping's key and the source from its From value. The key is
    /// also passed for the source so that errors point to propertyMappings['key'].from.
    /// </summary>
    private PropertyBindingDefinition ToInternalPropertyMapping(ContentType sourceContentType, ContentType targetContentType, KeyValuePair<string, PropertyMapping> propertyMapping)
    {
        var targetPropertyDefinition = GetPropertyDefinitionReference(propertyMapping.Key, targetContentType);
        var sourcePropertyDefinition = GetPropertyDefinitionReference(propertyMapping.Value.From, sourceContentType, propertyMapping.Key);

        // An empty Binding is stored as a null DefinitionKey, which mirrors the outbound
        // conversion of null to an empty string.
        return new PropertyBindingDefinition
        {
            SourcePropertyDefinition = sourcePropertyDefinition,
            TargetPropertyDefinition = targetPropertyDefinition,
            DefinitionKey = !string.IsNullOrEmpty(propertyMapping.Value.Binding) ? propertyMapping.Value.Binding : null
        };
    }

    /// <summary>
    /// Gets a propert name in the form: 'SomeBlock.BlockProperty'
    /// </summary>
    private string GetPropertyName(PropertyDefinitionReference propertyDefinitionReference, ContentType epiContentType)
    {
        // Properties are matched by ID among the given type's own definitions. Nested levels are
        // searched on the block's item type through recursion.
        var currentPropertyDefinition =
            epiContentType.PropertyDefinitions.FirstOrDefault(x => x.ID == propertyDefinitionReference.PropertyDefinitionId)
            ?? throw new InvalidPropertyReferenceException($"There is no property with id '{propertyDefinitionReference.PropertyDefinitionId}' on content type {epiContentType.Name}");

        var name = currentPropertyDefinition.Name;

        // A non-null ItemProperty means the reference continues into a block. The child's name is
        // appended after a dot. For example, an outer ID for Hero with an ItemProperty holding the
        // ID of Title gives "Hero.Title".
        if ((propertyDefinitionReference.ItemProperty) is not null)
        {
            if (currentPropertyDefinition.ItemTypeReference == null)
            {
                throw new InvalidPropertyReferenceException($"Property '{name}' on content type '{epiContentType.Name}' is not a block type.");
            }

            // The block's item type is loaded by GUID so the inner ID can be looked up in that
            // type's definitions.
            var itemContentType = _contentTypeLoader.GetContentType(currentPropertyDefinition.ItemTypeReference.GUID) ?? throw new InvalidPropertyReferenceException($"Could not load content type with id '{currentPropertyDefinition.ItemTypeReference.GUID}'");
            name += "." + GetPropertyName(propertyDefinitionReference.ItemProperty, itemContentType);
        }

        return name;
    }

    /// <summary>
    /// Gets the property reference from a property name in the form: 'SomeBlock.BlockProperty'
    /// </summary>
    private PropertyDefinitionReference GetPropertyDefinitionReference(string propertyName, ContentType epiContentType, string propertyKey = null)
    {
        // Builds the request path used as Source on errors. With a key "Teaser" it gives
        // propertyMappings['Teaser'].from; without a key, a target path such as "Hero.Title" gives
        // propertyMappings['Hero.Title'].
        string CreatePath()
        {
            if (propertyKey != null)
            {
                return $"propertyMappings['{propertyKey}'].{nameof(PropertyMapping.From).ToLower()}";
            }
            else
            {
                return $"propertyMappings['{propertyName}']";
            }
        }

        var currentContextContentType = epiContentType;
        // Empty segments are dropped, so "Hero..Title" resolves the same as "Hero.Title". An empty
        // name gives no segments, and a reference is returned with PropertyDefinitionId left at
        // its default.
        var splitName = propertyName.Split(PropertySeparator, System.StringSplitOptions.RemoveEmptyEntries);
        var propertyDefinitionReference = new PropertyDefinitionReference();
        // The head node is kept for the return value while this cursor moves down the ItemProperty
        // chain.
        var currentPropertyDefinitionReference = propertyDefinitionReference;

        for (int i = 0; i < splitName.Length; i++)
        {
            string? currentPropertyName = splitName[i];
            // Names match case-insensitively, and the first matching definition is used.
            var currentPropertyDefinition = currentContextContentType.PropertyDefinitions.FirstOrDefault(x => x.Name.Equals(currentPropertyName, System.StringComparison.OrdinalIgnoreCase));
            if (currentPropertyDefinition is null)
            {
                throw new InvalidPropertyReferenceException($"There is no property with name '{currentPropertyName}' on content type '{currentContextContentType.Name}'")
                {
                    Source = CreatePath()
                };
            }

            currentPropertyDefinitionReference.PropertyDefinitionId = currentPropertyDefinition.ID;

            // Every segment except the last must be a block. Tracing "Hero.Title": Hero's ID is
            // set, Hero's item type becomes the context, and a child node is linked. Title is then
            // found on that item type and its ID is set on the child, which ends the chain.
            if (i < splitName.Length - 1)
            {
                if (currentPropertyDefinition.ItemTypeReference == null)
                {
                    throw new InvalidPropertyReferenceException($"Property '{currentPropertyName}' on content type '{currentContextContentType.Name}' is not a component type.")
                    {
                        Source = CreatePath()
                    };
                }

                // The lookup uses the item type's GUID, while the error message reports its name.
                currentContextContentType = _contentTypeLoader.GetContentType(currentPropertyDefinition.ItemTypeReference.GUID) ?? throw new InvalidContentTypeException($"Could not load content type with key '{currentPropertyDefinition.ItemTypeReference.Name}'")
                {
                    Source = CreatePath()
                };
                currentPropertyDefinitionReference.ItemProperty = new PropertyDefinitionReference();
                currentPropertyDefinitionReference = currentPropertyDefinitionReference.ItemProperty;
            }
        }

        return propertyDefinitionReference;
    }
}
