/*
 * Stand-in for the CMS framework: keeps the validation rules of property definitions in memory,
 * by property definition ID.
 */
using EPiServer.DataAbstraction;

namespace EPiServer.Validation;

public sealed class PropertyValidationSettingsRepository : IPropertyValidationSettingsRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, List<IPropertyValidationSettings>> _settings = [];

    public IEnumerable<IPropertyValidationSettings> List(PropertyDefinition propertyDefinition)
    {
        lock (_lock)
            return _settings.TryGetValue(propertyDefinition.ID, out var settings) ? settings.ToList() : [];
    }

    public void Assign(PropertyDefinition propertyDefinition, IEnumerable<IPropertyValidationSettings> settings)
    {
        var list = settings.ToList();
        lock (_lock)
            _settings[propertyDefinition.ID] = list;
    }

    public void Clear(PropertyDefinition propertyDefinition)
    {
        lock (_lock)
            _settings.Remove(propertyDefinition.ID);
    }
}
