/*
 * Stand-in for the CMS framework: checks URL segments.
 */
namespace EPiServer.Web;

public interface IUrlSegmentGenerator
{
    /// <summary>True for a usable segment; null and "" count as usable (no segment).</summary>
    bool IsValid(string? segment);
}
