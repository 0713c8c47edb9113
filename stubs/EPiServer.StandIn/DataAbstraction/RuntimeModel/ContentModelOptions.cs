/*
 * Stand-in for the CMS framework: options of the content model; property types listed here are
 * not offered.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public class ContentModelOptions
{
    public ICollection<Type> UnsupportedPropertyTypes { get; } = new HashSet<Type>();
}
