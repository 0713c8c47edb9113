/*
 * How a composition node is displayed: its display template and the chosen settings.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class CompositionDisplaySettings
{
    public string? DisplayTemplate { get; set; }

    public Dictionary<string, string>? Settings { get; set; }
}
