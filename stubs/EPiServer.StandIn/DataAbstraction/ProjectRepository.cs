/*
 * Stand-in for the CMS framework: keeps projects (by ID, found by alias ignoring case) and their
 * items in memory. Saving assigns IDs and stamps and writes them back into the saved objects;
 * deleting a project deletes its items. Callers get copies.
 */
using EPiServer.Core;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

public class ProjectRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, Project> _projects = [];
    private readonly Dictionary<int, ProjectItem> _items = [];
    private readonly IPrincipalAccessor _principalAccessor;
    private int _lastProjectId;
    private int _lastItemId;

    public ProjectRepository(IPrincipalAccessor principalAccessor)
    {
        _principalAccessor = principalAccessor;
    }

    public Project? Get(string alias)
    {
        lock (_lock)
            return FindByAlias(alias)?.CreateWritableClone();
    }

    public Project? Get(int id)
    {
        lock (_lock)
            return _projects.TryGetValue(id, out var project) ? project.CreateWritableClone() : null;
    }

    public IEnumerable<Project> List()
    {
        lock (_lock)
            return _projects.Values.OrderBy(p => p.ID).Select(p => p.CreateWritableClone()).ToList();
    }

    /// <summary>
    /// ID 0 creates the project; any other ID updates it.
    /// </summary>
    public void Save(Project project)
    {
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            if (project.ID == 0 || !_projects.TryGetValue(project.ID, out var existing))
            {
                project.ID = project.ID == 0 ? ++_lastProjectId : project.ID;
                project.Created = now;
                project.CreatedBy = user;
            }
            else
            {
                project.Created = existing.Created;
                project.CreatedBy = existing.CreatedBy;
            }

            project.Saved = now;
            project.SavedBy = user;
            _projects[project.ID] = project.CreateWritableClone();
        }
    }

    public void Delete(string alias)
    {
        lock (_lock)
        {
            if (FindByAlias(alias) is not { } project)
                return;

            _projects.Remove(project.ID);
            foreach (var item in _items.Values.Where(i => i.ProjectID == project.ID).ToList())
                _items.Remove(item.ID);
        }
    }

    /// <summary>
    /// The project's items in the order they were added: <paramref name="maxRows"/> of them from
    /// <paramref name="startIndex"/>, with the number of all of them in
    /// <paramref name="totalCount"/>.
    /// </summary>
    public IEnumerable<ProjectItem> ListItems(int projectId, ProjectItemFilter? filter, int startIndex, int maxRows, out int totalCount)
    {
        lock (_lock)
        {
            var items = _items.Values.Where(i => i.ProjectID == projectId).OrderBy(i => i.ID).ToList();
            totalCount = items.Count;
            return items.Skip(startIndex).Take(maxRows).Select(i => i.Copy()).ToList();
        }
    }

    /// <summary>
    /// The items, in any project, of exactly the given versions.
    /// </summary>
    public IEnumerable<ProjectItem>? GetItems(IEnumerable<ContentReference> contentLinks)
    {
        var links = contentLinks.ToList();
        lock (_lock)
            return _items.Values.Where(i => links.Any(l => l == i.ContentLink)).OrderBy(i => i.ID).Select(i => i.Copy()).ToList();
    }

    public void SaveItems(IEnumerable<ProjectItem> items)
    {
        lock (_lock)
        {
            foreach (var item in items)
            {
                if (item.ID == 0)
                    item.ID = ++_lastItemId;
                _items[item.ID] = item.Copy();
            }
        }
    }

    public void DeleteItems(IEnumerable<int> ids)
    {
        lock (_lock)
        {
            foreach (var id in ids)
                _items.Remove(id);
        }
    }

    private Project? FindByAlias(string alias) =>
        _projects.Values.FirstOrDefault(p => string.Equals(p.Alias, alias, StringComparison.OrdinalIgnoreCase));
}
