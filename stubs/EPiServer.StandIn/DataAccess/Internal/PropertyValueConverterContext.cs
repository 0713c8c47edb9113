/*
 * Stand-in for the CMS framework: context passed to property value converters; carries nothing in
 * the stand-in.
 */
namespace EPiServer.DataAccess.Internal;

public class PropertyValueConverterContext
{
}
