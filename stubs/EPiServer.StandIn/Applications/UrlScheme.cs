/*
 * Stand-in for the CMS framework: the URL scheme a host prefers.
 */
namespace EPiServer.Applications;

public enum UrlScheme
{
    Http = 0,
    Https = 1,
}
