/*
 * Moves editor settings between a property definition's stored settings container and the public
 * property through a fixed, shared list of mappers. On the way out, every mapper reads the
 * container found by the definition's settings ID. On the way in, every mapper runs against the
 * context first and records the keys it consumed. Afterwards, any editor setting key that was not
 * recorded, for the property or for its items, becomes a model error.
 */
using EPiServer.Core.PropertySettings;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;
using EPiServer.SpecializedProperties.PropertySettings;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class SettingsMapper
{
    private IPropertySettingsRepository _propertySettingsRepository;
    /// <summary>
    /// Used when a property has no editor settings, so the key checks need no null branch. Nothing
    /// adds to it.
    /// </summary>
    private static readonly Dictionary<string, object?> EmptySettings = [];

    internal static readonly System.Type[] KnownSettingsTypes =
    [
        typeof(MultipleOptionsListSettings),
        typeof(AllowedTypesValidationSettings),
        typeof(XhtmlStringEditorPropertySettings),
    ];

    internal static readonly List<PropertySettingsMapper> Mappers =
    [
        new EnumerationPropertySettingsMapper(),
        new RichTextEditorPropertySettingsMapper(),
    ];

    public SettingsMapper(IPropertySettingsRepository propertySettingsRepository)
    {
        _propertySettingsRepository = propertySettingsRepository;
    }

    internal void MapToPublic(ContentTypeProperty contentTypeProperty, PropertyDefinition propertyDefinition)
    {
        System.ArgumentNullException.ThrowIfNull(contentTypeProperty);
        System.ArgumentNullException.ThrowIfNull(propertyDefinition);

        // When no container exists for the settings ID, the public property is left as it is.
        if (_propertySettingsRepository.TryGetContainer(propertyDefinition.SettingsID, out var container))
        {
            Mappers.ForEach(mapper => mapper.MapToPublic(contentTypeProperty, container));
        }
    }

    internal static void MapToInternal(PropertySettingsMappingContext context)
    {
        // Without internal wrappers, nothing is mapped and no unmatched-setting errors are raised.
        if (context.Internal is null)
        {
            return;
        }

        Mappers.ForEach(mapper => mapper.MapToInternal(context));

        var editorSettings = context.Public.EditorSettings ?? EmptySettings;
        var unprocessedSettings = editorSettings.Keys.Where(setting => !context.ProcessedSettings.Contains(setting));
        foreach (var setting in unprocessedSettings)
        {
            context.AddModelError($"The field '{setting}' does not match a valid setting.", $"{context.Path}.editorSettings.{setting}");
        }

        var itemSettings = context.Public.Items?.EditorSettings ?? EmptySettings;
        // Item settings are checked against the same processed set, so a key consumed for the
        // property also counts for its items. For example, an unclaimed item key foo is reported
        // at {Path}.items.editorSettings.foo.
        var unprocessedItemSettings = itemSettings.Keys.Where(setting => !context.ProcessedSettings.Contains(setting));
        foreach (var setting in unprocessedItemSettings)
        {
            context.AddModelError($"The field '{setting}' does not match a valid setting.", $"{context.Path}.items.editorSettings.{setting}");
        }
    }
}
