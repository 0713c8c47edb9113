/*
 * Stand-in for the CMS framework: a property of a model class, with the attributes on it.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public class PropertyDefinitionModel
{
    public string Name { get; } = string.Empty;

    public AttributeList Attributes { get; } = new([]);

    /// <summary>The attributes declared on a model property.</summary>
    public sealed class AttributeList(IEnumerable<Attribute> attributes)
    {
        private readonly List<Attribute> _attributes = attributes.ToList();

        public bool AttributeExist<TAttribute>() where TAttribute : Attribute => _attributes.OfType<TAttribute>().Any();
    }
}
