/*
 * Stand-in for the CMS framework: checks a principal's rights on a content item.
 */
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

public interface IContentAccessEvaluator
{
    /// <summary>
    /// A null principal means the current user; NoAccess is always granted.
    /// </summary>
    bool HasAccess(IContent content, IPrincipal? principal, AccessLevel access);
}
