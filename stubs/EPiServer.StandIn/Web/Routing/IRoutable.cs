/*
 * Stand-in for the CMS framework: content that has a URL segment.
 */
namespace EPiServer.Web.Routing;

public interface IRoutable
{
    string? RouteSegment { get; set; }
}
