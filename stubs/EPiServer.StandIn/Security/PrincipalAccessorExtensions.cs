/*
 * Stand-in for the CMS framework: the current user's name through the principal accessor.
 */
namespace EPiServer.Security;

public static class PrincipalAccessorExtensions
{
    /// <summary>
    /// The name of the current principal, empty for an anonymous one.
    /// </summary>
    public static string CurrentName(this IPrincipalAccessor accessor) =>
        accessor.Principal?.Identity?.Name ?? string.Empty;
}
