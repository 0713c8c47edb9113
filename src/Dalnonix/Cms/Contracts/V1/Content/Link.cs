/*
 * A link property value: the URL with its title, text, target and any further attributes.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

public class Link
{
    public Uri? Url { get; set; }

    public string? Title { get; set; }

    public string? Text { get; set; }

    public string? Target { get; set; }

    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
}
