/*
 * Stand-in for the CMS framework: the child content types a content type allows beneath its items.
 */
namespace EPiServer.DataAbstraction;

public class AvailableSetting
{
    public Availability Availability { get; set; }

    /// <summary>Names of the allowed child types, for Specific (or Undefined with names).</summary>
    public IList<string> AllowedContentTypeNames { get; } = new List<string>();

    /// <summary>Set by the settings store when the setting is registered.</summary>
    public DateTime? Saved { get; internal set; }

    internal AvailableSetting Copy()
    {
        var copy = new AvailableSetting { Availability = Availability, Saved = Saved };
        foreach (var name in AllowedContentTypeNames)
            copy.AllowedContentTypeNames.Add(name);
        return copy;
    }

    /// <summary>
    /// All, or Undefined without names, allows any type; None allows nothing; otherwise the type
    /// must be listed (ignoring case).
    /// </summary>
    internal bool Allows(string contentTypeName) => Availability switch
    {
        Availability.All => true,
        Availability.None => false,
        Availability.Undefined when AllowedContentTypeNames.Count == 0 => true,
        _ => AllowedContentTypeNames.Contains(contentTypeName, StringComparer.OrdinalIgnoreCase),
    };
}
