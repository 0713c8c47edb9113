/*
 * Stand-in for the CMS framework: reads the user of the current HTTP request on every access,
 * falling back to the thread's principal and then to an anonymous one. Stand-in services that act
 * on a user's behalf with full rights (the approval engine applying a decision) may put another
 * principal in place for the current async flow.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.Http;

namespace EPiServer.Security;

public sealed class PrincipalAccessor : IPrincipalAccessor
{
    private static readonly IPrincipal Anonymous = new GenericPrincipal(new GenericIdentity(string.Empty), []);
    private static readonly AsyncLocal<IPrincipal?> Override = new();
    private readonly IHttpContextAccessor _httpContextAccessor;

    public PrincipalAccessor(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public IPrincipal Principal =>
        Override.Value ?? _httpContextAccessor.HttpContext?.User ?? Thread.CurrentPrincipal ?? Anonymous;

    /// <summary>
    /// Makes <paramref name="principal"/> the current one until the result is disposed.
    /// </summary>
    internal static IDisposable Impersonate(IPrincipal principal)
    {
        var previous = Override.Value;
        Override.Value = principal;
        return new Restore(previous);
    }

    private sealed class Restore(IPrincipal? previous) : IDisposable
    {
        public void Dispose() => Override.Value = previous;
    }
}
