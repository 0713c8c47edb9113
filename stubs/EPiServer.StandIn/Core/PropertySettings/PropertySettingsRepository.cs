/*
 * Stand-in for the CMS framework: the in-memory property settings store. Loads hand out copies, so
 * a container changes in the store only when it is saved.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.Core.PropertySettings;

public class PropertySettingsRepository : IPropertySettingsRepository
{
    private readonly ConcurrentDictionary<Guid, PropertySettingsContainer> _containers = new();

    public bool TryGetContainer(Guid settingsId, [MaybeNullWhen(false)] out PropertySettingsContainer container)
    {
        if (settingsId != Guid.Empty && _containers.TryGetValue(settingsId, out var stored))
        {
            container = stored.Copy();
            return true;
        }
        container = null;
        return false;
    }

    public void Save(PropertySettingsContainer container) => _containers[container.Id] = container.Copy();
}
