/*
 * A setting of a display template, with the editor used for it and its choices by key.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class DisplaySetting
{
    public string DisplayName { get; set; }

    public string? Editor { get; set; }

    public int SortOrder { get; set; }

    public Dictionary<string, DisplaySettingChoice> Choices { get; set; } = [];
}
