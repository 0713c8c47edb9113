/*
 * Stand-in for the CMS framework: the names under which a content source's property mappings
 * store the source fields for an item's key and name.
 */
namespace EPiServer.ContentSources;

public static class PropertyMappings
{
    public const string Id = "Id";

    public const string Name = "Name";
}
