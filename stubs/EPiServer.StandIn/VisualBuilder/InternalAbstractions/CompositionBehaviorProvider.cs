/*
 * Stand-in for the CMS framework: the composition behaviours content types may have, by their
 * canonical names.
 */
namespace EPiServer.VisualBuilder.InternalAbstractions;

public class CompositionBehaviorProvider
{
    private static readonly string[] Behaviors = ["SectionEnabled"];

    /// <summary>
    /// The canonical name of the behaviour, matched ignoring case; null when it is not supported.
    /// </summary>
    public string? GetCanonical(string name) =>
        Behaviors.FirstOrDefault(b => string.Equals(b, name, StringComparison.OrdinalIgnoreCase));
}
