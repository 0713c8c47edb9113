/*
 * Stand-in for the CMS framework: a display template - the display settings (with their choices)
 * offered for composition nodes of a node type, base type or content type.
 */
namespace EPiServer.DataAbstraction;

public class DisplayTemplate
{
    public string Key { get; set; }

    public string? Name { get; set; }

    public string? NodeType { get; set; }

    public ContentTypeBase? BaseType { get; set; }

    public int? ContentTypeID { get; set; }

    public bool IsDefault { get; set; }

    public DateTime Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime Saved { get; set; }

    public string? SavedBy { get; set; }

    public List<DisplaySetting> Settings { get; private set; } = [];

    /// <summary>
    /// A deep copy: settings and their choices are copied too.
    /// </summary>
    public DisplayTemplate CreateWritableClone()
    {
        var clone = (DisplayTemplate)MemberwiseClone();
        clone.Settings = Settings.Select(s => new DisplaySetting
        {
            Key = s.Key,
            Name = s.Name,
            Editor = s.Editor,
            SortOrder = s.SortOrder,
            Choices = s.Choices.Select(c => new DisplaySettingChoice { Key = c.Key, Name = c.Name, SortOrder = c.SortOrder }).ToList(),
        }).ToList();
        return clone;
    }
}
