/*
 * Stand-in for the CMS framework: a property holding raw JSON text.
 */
namespace EPiServer.Core;

public class PropertyJsonString : PropertyJson
{
}
