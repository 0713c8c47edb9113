/*
 * Stand-in for the CMS site that hosts the content API: registers the CMS stand-in and listens on
 * the address given with --urls.
 */
using EPiServer.ServiceLocation;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCmsStandIn();

var app = builder.Build();
app.Run();

public partial class Program;
