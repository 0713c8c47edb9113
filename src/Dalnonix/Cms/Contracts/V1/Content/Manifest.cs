/*
 * The exported or imported definitions of a site, by section, and when they were last changed.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class Manifest
{
    public IEnumerable<Locale>? Locales { get; set; }

    public IEnumerable<PropertyGroup>? PropertyGroups { get; set; }

    public IEnumerable<ContentType>? ContentTypes { get; set; }

    public IEnumerable<DisplayTemplate>? DisplayTemplates { get; set; }

    public DateTimeOffset LastModified { get; set; }
}
