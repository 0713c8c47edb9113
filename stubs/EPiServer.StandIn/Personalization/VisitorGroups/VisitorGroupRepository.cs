/*
 * Stand-in for the CMS framework: the visitor groups of the site, held in memory; the stand-in
 * site defines none.
 */
namespace EPiServer.Personalization.VisitorGroups;

public sealed class VisitorGroupRepository : IVisitorGroupRepository
{
    private readonly List<VisitorGroup> _groups = [];

    public VisitorGroup? Load(Guid id) => _groups.FirstOrDefault(g => g.Id == id);

    public IEnumerable<VisitorGroup> List() => _groups.ToList();
}
