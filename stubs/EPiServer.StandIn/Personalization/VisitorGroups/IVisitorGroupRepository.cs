/*
 * Stand-in for the CMS framework: lists visitor groups.
 */
namespace EPiServer.Personalization.VisitorGroups;

public interface IVisitorGroupRepository
{
    VisitorGroup? Load(Guid id);

    IEnumerable<VisitorGroup> List();
}
