/*
 * Stand-in for the CMS framework: tells the model type behind an object. The stand-in creates no
 * proxies, so it is the object's own type.
 */
namespace EPiServer;

public static class ObjectTypeExtensions
{
    public static Type GetOriginalType(this object instance) => instance.GetType();
}
