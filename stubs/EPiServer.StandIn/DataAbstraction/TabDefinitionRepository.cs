/*
 * Stand-in for the CMS framework: keeps tabs in memory, each a private copy; loads hand out
 * copies. A tab with ID 0 is added (its name must be new, and one equal to a system tab's name is
 * reported as reserved); any other replaces the stored tab with its ID. The store starts with the
 * system tabs "Information" and "Advanced".
 */
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.DataAbstraction;

public sealed class TabDefinitionRepository : ITabDefinitionRepository
{
    private readonly object _lock = new();
    /// <summary>
    /// Tabs live only in this dictionary for the life of the repository instance, unlike the CMS,
    /// which stores them in its database, so saved tabs are lost when the process ends.
    /// </summary>
    private readonly Dictionary<int, TabDefinition> _tabs = [];
    private readonly IServiceProvider _services;
    private int _lastId;

    public TabDefinitionRepository(IServiceProvider services)
    {
        _services = services;
        var created = DateTime.UtcNow;
        foreach (var (name, sortIndex) in new[] { ("Information", 10), ("Advanced", 20) })
        {
            var id = ++_lastId;
            _tabs[id] = new TabDefinition
            {
                ID = id,
                Name = name,
                SortIndex = sortIndex,
                IsSystemTab = true,
                Created = created,
                CreatedBy = string.Empty,
                Saved = created,
                SavedBy = string.Empty,
            };
        }
    }

    public TabDefinition? Load(string name)
    {
        lock (_lock)
            return Find(name)?.CreateWritableClone();
    }

    public IEnumerable<TabDefinition> List()
    {
        lock (_lock)
            return _tabs.Values.OrderBy(t => t.SortIndex).ThenBy(t => t.ID).Select(t => t.CreateWritableClone()).ToList();
    }

    public void Save(TabDefinition tabDefinition)
    {
        var user = _services.GetService<IPrincipalAccessor>()?.CurrentName() ?? string.Empty;
        lock (_lock)
        {
            var stored = _tabs.GetValueOrDefault(tabDefinition.ID);
            if (Find(tabDefinition.Name) is { } clash && clash.ID != stored?.ID)
            {
                var exception = new ConflictingResourceException($"A tab with the name '{tabDefinition.Name}' already exists.", nameof(TabDefinition.Name));
                if (clash.IsSystemTab)
                    exception.Data["ReservedNames"] = string.Join(",", _tabs.Values.Where(t => t.IsSystemTab).Select(t => t.Name));
                throw exception;
            }

            var now = DateTime.UtcNow;
            if (stored is null)
            {
                tabDefinition.ID = ++_lastId;
                tabDefinition.IsSystemTab = false;
                tabDefinition.Created = now;
                tabDefinition.CreatedBy = user;
            }
            else
            {
                tabDefinition.IsSystemTab = stored.IsSystemTab;
                tabDefinition.Created = stored.Created;
                tabDefinition.CreatedBy = stored.CreatedBy;
            }
            tabDefinition.Saved = now;
            tabDefinition.SavedBy = user;
            _tabs[tabDefinition.ID] = tabDefinition.CreateWritableClone();
        }
    }

    public void Delete(string name)
    {
        lock (_lock)
        {
            if (Find(name) is { } tab)
                _tabs.Remove(tab.ID);
        }
    }

    private TabDefinition? Find(string name) =>
        _tabs.Values.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
}
