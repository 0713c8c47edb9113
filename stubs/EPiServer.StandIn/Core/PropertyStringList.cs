/*
 * Stand-in for the CMS framework: a JSON-stored list of text values.
 */
namespace EPiServer.Core;

public class PropertyStringList : PropertyList<string>
{
}
