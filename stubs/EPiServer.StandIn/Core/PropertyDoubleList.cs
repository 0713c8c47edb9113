/*
 * Stand-in for the CMS framework: a JSON-stored list of floating-point values.
 */
namespace EPiServer.Core;

public class PropertyDoubleList : PropertyList<double>
{
}
