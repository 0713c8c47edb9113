/*
 * Stand-in for the CMS framework: keeps display templates in memory by key, ignoring case, and
 * stamps them on save. Callers get copies, so stored templates change only through Save.
 */
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

public sealed class DisplayTemplateRepository : IDisplayTemplateRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<string, DisplayTemplate> _templates = new(StringComparer.OrdinalIgnoreCase);
    private readonly IPrincipalAccessor _principalAccessor;

    public DisplayTemplateRepository(IPrincipalAccessor principalAccessor)
    {
        _principalAccessor = principalAccessor;
    }

    public DisplayTemplate? Load(string key)
    {
        lock (_lock)
            return _templates.TryGetValue(key, out var template) ? template.CreateWritableClone() : null;
    }

    public IEnumerable<DisplayTemplate> List()
    {
        lock (_lock)
            return _templates.Values.Select(t => t.CreateWritableClone()).ToList();
    }

    public void Save(DisplayTemplate displayTemplate)
    {
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            var existing = _templates.GetValueOrDefault(displayTemplate.Key);
            displayTemplate.Created = existing?.Created ?? now;
            displayTemplate.CreatedBy = existing is null ? user : existing.CreatedBy;
            displayTemplate.Saved = now;
            displayTemplate.SavedBy = user;
            _templates[displayTemplate.Key] = displayTemplate.CreateWritableClone();
        }
    }

    public void Delete(string key)
    {
        lock (_lock)
            _templates.Remove(key);
    }
}
