/*
 * Stand-in for the CMS framework: one setting of a display template, with its choices.
 */
namespace EPiServer.DataAbstraction;

public class DisplaySetting
{
    public string Key { get; set; }

    public string? Name { get; set; }

    public string? Editor { get; set; }

    public int SortOrder { get; set; }

    public List<DisplaySettingChoice> Choices { get; set; } = [];
}
