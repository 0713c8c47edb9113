/*
 * Stand-in for the CMS framework: whether a property holds one value or a list of values of its
 * definition type. Only the two shared instances exist, so stored definitions compare equal to them.
 */
namespace EPiServer.DataAbstraction;

public sealed class PropertyDefinitionKind
{
    private readonly string _name;

    private PropertyDefinitionKind(string name) => _name = name;

    public static PropertyDefinitionKind Value { get; } = new("Value");

    public static PropertyDefinitionKind List { get; } = new("List");

    public override string ToString() => _name;
}
