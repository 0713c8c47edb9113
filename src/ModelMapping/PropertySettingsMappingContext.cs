/*
 * Carries the state for mapping a public property's editor settings into internal settings
 * wrappers.
 */
using EPiServer.Core.PropertySettings;
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Collections.Generic;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class PropertySettingsMappingContext(OperationContext outerContext, string member) : MappingContext<ContentTypeProperty, List<PropertySettingsWrapper>>(outerContext, member)
{
    /// <summary>
    /// Gets or initializes the key used to identify the associated content type property.
    /// </summary>
    /// <remarks>The key must be specified when initializing the instance. This property is typically used to
    /// correlate cached settings on PropertyDefinition and eventual property mappings.</remarks>
    public required string Key { get; init; }

    /// <summary>
    /// Mappers record here each setting key they consume, ignoring case. SettingsMapper reports any
    /// editor setting key left out of this set as not matching a valid setting.
    /// </summary>
    public HashSet<string> ProcessedSettings { get; } = new(StringComparer.OrdinalIgnoreCase);
}
