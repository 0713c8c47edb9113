/*
 * Stand-in for the CMS framework: one choice of a display setting.
 */
namespace EPiServer.DataAbstraction;

public class DisplaySettingChoice
{
    public string Key { get; set; }

    public string? Name { get; set; }

    public int SortOrder { get; set; }
}
