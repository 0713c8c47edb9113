/*
 * Stand-in for the CMS framework: a named group of visitors content can be personalised for.
 */
namespace EPiServer.Personalization.VisitorGroups;

public class VisitorGroup
{
    public Guid Id { get; }

    public string Name { get; }
}
