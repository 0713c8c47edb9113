/*
 * Stand-in for the CMS framework: how a property's values are indexed for search.
 */
namespace EPiServer.DataAbstraction;

public enum IndexingType
{
    Default,
    Disabled,
    Queryable,
    Searchable,
}
