/*
 * Stand-in for the CMS framework: one content version, in one language, added to a project.
 */
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class ProjectItem
{
    /// <summary>
    /// 0 until the item is saved.
    /// </summary>
    public int ID { get; internal set; }

    public int ProjectID { get; set; }

    public ContentReference ContentLink { get; set; }

    public string? Category { get; set; }

    public CultureInfo Language { get; set; }

    internal ProjectItem Copy() => (ProjectItem)MemberwiseClone();
}
