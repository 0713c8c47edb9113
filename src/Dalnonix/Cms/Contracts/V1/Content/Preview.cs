/*
 * A preview URL of a content version in one application.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Preview
{
    public string Application { get; set; }

    public string Url { get; set; }
}
