/*
 * Stand-in for the CMS framework: thrown when content that is, or contains, an application's entry
 * point is deleted.
 */
namespace EPiServer.Applications;

public class ApplicationEntryPointException : Exception
{
    public ApplicationEntryPointException(Application application)
        : base($"The content is the entry point of the application '{application.Name}' or contains it.")
    {
        Application = application;
    }

    public Application Application { get; }
}
