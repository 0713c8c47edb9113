/*
 * Stand-in for the CMS site that hosts the content API: registers the CMS stand-in, a stand-in
 * sign-in that signs each request in as the user and roles the "SignIn" settings name, the
 * "cms-admin-policy" policy and the content API, and listens on the address given with --urls.
 */
using Dalnonix.Cms.Service.V1.Content.DependencyInjection;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCmsStandIn();
builder.Services.AddAuthentication(SettingsSignInHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, SettingsSignInHandler>(SettingsSignInHandler.SchemeName, null);
builder.Services.AddAuthorization(o => o.AddPolicy("cms-admin-policy", p => p.RequireRole(SettingsSignInHandler.AdminRole)));
builder.Services.AddContentApi();

var app = builder.Build();
app.UseAuthentication();
app.UseContentApi();
app.Run();

public partial class Program;
