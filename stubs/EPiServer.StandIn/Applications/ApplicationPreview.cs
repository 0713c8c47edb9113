/*
 * Stand-in for the CMS framework: a preview link of a content version in one application.
 */
namespace EPiServer.Applications;

public class ApplicationPreview
{
    public ApplicationPreview(string applicationName, string? url)
    {
        ApplicationName = applicationName;
        Url = url;
    }

    public string ApplicationName { get; }

    public string? Url { get; }
}
