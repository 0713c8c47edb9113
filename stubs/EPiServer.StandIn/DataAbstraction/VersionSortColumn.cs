/*
 * Stand-in for the CMS framework: the column a version listing is sorted by.
 */
namespace EPiServer.DataAbstraction;

public enum VersionSortColumn
{
    /// <summary>When the version was last saved.</summary>
    Changed,
}
