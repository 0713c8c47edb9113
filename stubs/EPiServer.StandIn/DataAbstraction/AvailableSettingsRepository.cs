/*
 * Stand-in for the CMS framework: keeps each content type's availability setting in memory, by
 * content type ID, stamping it when registered. Types without a setting allow every child type.
 */
namespace EPiServer.DataAbstraction;

public sealed class AvailableSettingsRepository : IAvailableSettingsRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, AvailableSetting> _settings = [];

    public void RegisterSetting(ContentType contentType, AvailableSetting setting)
    {
        var stored = setting.Copy();
        stored.Saved = DateTime.UtcNow;
        lock (_lock)
            _settings[contentType.ID] = stored;
        setting.Saved = stored.Saved;
    }

    /// <summary>A copy of the type's setting, or null when none was registered.</summary>
    internal AvailableSetting? Get(int contentTypeId)
    {
        lock (_lock)
            return _settings.GetValueOrDefault(contentTypeId)?.Copy();
    }
}
