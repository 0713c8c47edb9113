/*
 * Stand-in for the CMS framework: a property group declared by deployed model code.
 */
namespace EPiServer.DataAbstraction;

public class GroupDefinition
{
    public string Name { get; }

    public string? DisplayName { get; }

    public int Order { get; }
}
