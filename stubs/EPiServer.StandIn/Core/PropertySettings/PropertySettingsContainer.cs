/*
 * Stand-in for the CMS framework: the editor settings of one property definition, at most one
 * settings object per settings class, keyed by the class's full name.
 */
namespace EPiServer.Core.PropertySettings;

public class PropertySettingsContainer
{
    public PropertySettingsContainer(Guid id) => Id = id;

    public Guid Id { get; }

    /// <summary>Settings class full name to wrapper; removing entries while enumerating is allowed.</summary>
    public IDictionary<string, PropertySettingsWrapper> Settings { get; } = new Dictionary<string, PropertySettingsWrapper>();

    public void AddSettings(PropertySettingsWrapper wrapper) => Settings[Key(wrapper.PropertySettings.GetType())] = wrapper;

    public void RemoveSettings(PropertySettingsWrapper wrapper)
    {
        foreach (var (key, value) in Settings)
        {
            if (ReferenceEquals(value, wrapper))
            {
                Settings.Remove(key);
            }
        }
    }

    public PropertySettingsWrapper? GetSetting(Type settingsType) => Settings.TryGetValue(Key(settingsType), out var wrapper) ? wrapper : null;

    /// <summary>A copy holding new wrappers around the same settings objects.</summary>
    internal PropertySettingsContainer Copy()
    {
        var copy = new PropertySettingsContainer(Id);
        foreach (var (key, wrapper) in Settings)
        {
            copy.Settings[key] = new PropertySettingsWrapper { PropertySettings = wrapper.PropertySettings };
        }
        return copy;
    }

    private static string Key(Type settingsType) => settingsType.FullName ?? settingsType.Name;
}
