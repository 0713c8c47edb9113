/*
 * Client hints that widen what a GET returns: removed (deleted) items, or the inherited resource
 * when the item has none of its own. Inherited and Inheritance are two names for the same hint.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

[Flags]
public enum AcceptResource
{
    None = 0,
    Removed = 1,
    Inherited = 2,
    Inheritance = Inherited,
    NoInheritance = 4,
    Full = Removed | Inherited,
}
