/*
 * Stand-in for the CMS framework: the kind of preview links wanted.
 */
namespace EPiServer.Applications;

public enum ApplicationPreviewContextMode
{
    Display = 0,
}
