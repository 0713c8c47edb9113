/*
 * Stand-in for the CMS framework: query parameter names used inside permanent-link URLs.
 */
namespace EPiServer.Web.Routing;

public static class RoutingConstants
{
    public const string LanguageQueryParameter = "cmslanguage";
    public const string RemainingPathParameter = "cmsremainingpath";
}
