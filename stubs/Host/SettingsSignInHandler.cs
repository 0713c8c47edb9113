/*
 * Stand-in for the site's sign-in: every request is signed in as the user and roles that the
 * "SignIn" settings name; without a user name the request stays anonymous.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

public class SettingsSignInHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IConfiguration configuration)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Settings";
    public const string AdminRole = "Administrators";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var user = configuration["SignIn:User"];
        if (string.IsNullOrEmpty(user))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var claims = new List<Claim> { new(ClaimTypes.Name, user) };
        claims.AddRange(configuration.GetSection("SignIn:Roles").Get<string[]>()?.Select(r => new Claim(ClaimTypes.Role, r)) ?? []);
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}
