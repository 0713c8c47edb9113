/*
 * Stand-in for the CMS framework: a JSON-stored list of date values.
 */
namespace EPiServer.Core;

public class PropertyDateList : PropertyList<DateTime>
{
}
