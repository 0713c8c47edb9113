/*
 * Stand-in for the CMS framework: the direction a version listing is sorted in.
 */
namespace EPiServer.DataAbstraction;

public enum VersionSortDirection
{
    Ascending,
    Descending,
}
