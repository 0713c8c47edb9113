/*
 * Stand-in for the CMS framework: a JSON-stored list of content reference values.
 */
namespace EPiServer.Core;

public class PropertyContentReferenceList : PropertyList<ContentReference>
{
}
