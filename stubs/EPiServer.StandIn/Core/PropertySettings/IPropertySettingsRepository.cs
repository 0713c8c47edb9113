/*
 * Stand-in for the CMS framework: stores property settings containers by their ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.Core.PropertySettings;

public interface IPropertySettingsRepository
{
    /// <summary>False for Guid.Empty or an unknown ID.</summary>
    bool TryGetContainer(Guid settingsId, [MaybeNullWhen(false)] out PropertySettingsContainer container);

    /// <summary>Adds or replaces the container under its ID.</summary>
    void Save(PropertySettingsContainer container);
}
