/*
 * Stand-in for the CMS framework: an object, such as a content item, that carries a security
 * descriptor.
 */
namespace EPiServer.Security;

public interface ISecurable
{
    IContentSecurityDescriptor GetSecurityDescriptor();
}
