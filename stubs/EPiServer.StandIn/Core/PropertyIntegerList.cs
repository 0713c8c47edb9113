/*
 * Stand-in for the CMS framework: a JSON-stored list of integer values.
 */
namespace EPiServer.Core;

public class PropertyIntegerList : PropertyList<int>
{
}
