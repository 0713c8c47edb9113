/*
 * One choice of a display setting.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class DisplaySettingChoice
{
    public string DisplayName { get; set; }

    public int SortOrder { get; set; }
}
