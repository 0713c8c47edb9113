/*
 * Stand-in for the CMS framework: checks a content source save may skip.
 */
namespace EPiServer.ContentSources;

[Flags]
public enum SkipContentSourceValidation
{
    None = 0,
    References = 1,
    KeyFormat = 2,
}
