using EPiServer.Core.PropertySettings;
using EPiServer.DataAbstraction;
using System.Collections.Generic;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Represents the mapping between a property and its settings wrapper, including settings wrappers
/// applied to child properties.
/// </summary>
internal record struct PropertySettingsMap(PropertyDefinition Property, List<PropertySettingsWrapper> SettingsWrapper);
