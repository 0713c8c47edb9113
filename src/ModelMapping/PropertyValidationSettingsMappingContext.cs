/*
 * Carries the state for mapping a property's public validation details into internal validation
 * settings: the property key, the content type it belongs to, and a set of processed setting
 * names.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Context for mapping property validation settings during content type property mapping operations.
/// </summary>
internal class PropertyValidationSettingsMappingContext(OperationContext outerContext, string member) : MappingContext<ContentTypeProperty, List<IPropertyValidationSettings>>(outerContext, member)
{
    /// <summary>
    /// Gets the unique key identifying the content type property associated with this context.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// Gets the content type associated with the current operation context.
    /// </summary>
    public required ContentType ContentType { get; init; }

    public HashSet<string> ProcessedSettings { get; } = new(StringComparer.OrdinalIgnoreCase);
}
