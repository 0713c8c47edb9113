/*
 * Stand-in for the CMS framework: the property groups declared by deployed model code. The
 * stand-in host deploys no model code, so it holds none.
 */
namespace EPiServer.DataAbstraction;

public class GroupDefinitionRepository
{
    private readonly List<GroupDefinition> _groups = [];

    /// <summary>The group with the name (ignoring case), or null.</summary>
    public GroupDefinition? Load(string name) =>
        _groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<GroupDefinition> List() => _groups.ToList();
}
