/*
 * Stand-in for the CMS framework: gives the principal of the current request.
 */
using System.Security.Principal;

namespace EPiServer.Security;

public interface IPrincipalAccessor
{
    IPrincipal Principal { get; }
}
