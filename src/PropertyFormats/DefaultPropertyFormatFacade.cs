/*
 * Looks up and lists the CMS property definition types that have a public format, and turns them
 * into public property format models. Lookup and listing share one filter: the repository list
 * without the configured unsupported types, then without hidden types unless deleted ones are
 * allowed, then without types whose public mapping yields no format string. Lookup converts the
 * public key to an internal name and matches it case-insensitively. Listing maps every match and
 * pages the result in memory.
 */
using System.Linq;

using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;

using Microsoft.Extensions.Options;

using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;


namespace Dalnonix.Cms.Service.V1.Content.PropertyFormats;

internal sealed class DefaultPropertyFormatFacade : IPropertyFormatFacade
{
    /// <summary>
    /// Keys that are empty or longer than 255 characters are answered as not found before the
    /// repository is queried.
    /// </summary>
    private const int KeyMaxLength = 255;

    private readonly IPropertyDefinitionTypeRepository propertyDefinitionTypeRepository;
    private readonly IOptions<ContentModelOptions> contentModelOptions;

    public DefaultPropertyFormatFacade(IPropertyDefinitionTypeRepository repository, IOptions<ContentModelOptions> contentModelOptions)
    {
        this.propertyDefinitionTypeRepository = repository;
        this.contentModelOptions = contentModelOptions;
    }

    public Task<PropertyFormat?> GetAsync(string key, bool allowDeleted = false, CancellationToken cancellationToken = default)
    {
        if (key.Length > KeyMaxLength || key.Length == 0)
        {
            return Task.FromResult<PropertyFormat?>(null);
        }

        key = PropertyFormatMapper.MapToInternalName(key);

        // The first case-insensitive match wins, so two types whose names differ only by case
        // resolve to whichever the repository lists first.
        PropertyDefinitionType? propertyDefinitionType = ListPropertyDefinitionTypes(allowDeleted)
            .FirstOrDefault(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase));

        PropertyFormat? result = propertyDefinitionType is null ? null : PropertyFormatMapper.MapToPublic(propertyDefinitionType);
        return Task.FromResult(result);
    }

    public Task<IPagedEnumerable<PropertyFormat>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
    {
        var allItems = ListPropertyDefinitionTypes(allowDeleted: false)
            .Select(PropertyFormatMapper.MapToPublic)
            .ToList();

        return Task.FromResult(allItems.SlicePage(options));
    }

    private IEnumerable<PropertyDefinitionType> ListPropertyDefinitionTypes(bool allowDeleted)
    {
        return propertyDefinitionTypeRepository.ListSupported(contentModelOptions.Value)
            .Where(x => IsPublicFormat(x, allowDeleted));
    }

    /// <summary>
    /// Hidden types count as deleted here and pass only when the caller allows deleted formats.
    /// </summary>
    private static bool IsPublicFormat(PropertyDefinitionType type, bool allowDeleted)
    {
        if (type.Hidden && !allowDeleted)
        {
            return false;
        }

        return !string.IsNullOrEmpty(ContentTypePropertyMapper.MapToPublicType(type).Format);
    }
}
