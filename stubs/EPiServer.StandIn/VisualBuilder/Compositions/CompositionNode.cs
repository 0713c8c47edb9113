/*
 * Stand-in for the CMS framework: a node of a visual-builder composition tree, with its display
 * template and display settings.
 */
namespace EPiServer.VisualBuilder.Compositions;

public abstract class CompositionNode
{
    public string Key { get; set; }

    public string? Name { get; set; }

    public string? NodeType { get; set; }

    public string? LayoutType { get; set; }

    public string? DisplayTemplateKey { get; set; }

    public IDictionary<string, string>? DisplaySettings { get; set; }
}
