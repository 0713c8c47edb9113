/*
 * Serves the API's OpenAPI document at /_cms/v1/docs/content-openapi.json. The document is
 * generated from the API's endpoints by Microsoft.AspNetCore.OpenApi; AddOpenApiDocumentation
 * registers that generator in the API container and UseOpenApiDocumentation answers the document
 * path, titled with the given name, versioned with the assembly's version and with the request's
 * path base, where the API is mounted, as its server. The generator is taken from the API
 * application's own services, which support keyed services.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;

namespace Dalnonix.Cms.Service.V1.Documentation;

public static class OpenApiDocumentationExtensions
{
    private const string DocumentName = "content-openapi";

    public static IServiceCollection AddOpenApiDocumentation(this IServiceCollection services)
    {
        return services.AddOpenApi(DocumentName);
    }

    public static IApplicationBuilder UseOpenApiDocumentation(this IApplicationBuilder app, Assembly assembly, string name)
    {
        var version = assembly.GetName().Version?.ToString() ?? "1.0";
        var services = app.ApplicationServices;
        return app.MapWhen(
            context => string.Equals(context.Request.PathBase.Add(context.Request.Path).Value, ContentServiceInfo.OpenApiSpecification, StringComparison.OrdinalIgnoreCase),
            branch => branch.Run(async context =>
            {
                var provider = services.GetRequiredKeyedService<IOpenApiDocumentProvider>(DocumentName);
                var document = await provider.GetOpenApiDocumentAsync(context.RequestAborted);
                document.Info.Title = name;
                document.Info.Version = version;
                document.Servers = [new OpenApiServer { Url = context.Request.PathBase.Value }];
                var json = await document.SerializeAsJsonAsync(OpenApiSpecVersion.OpenApi3_1, context.RequestAborted);
                context.Response.ContentType = "application/json;charset=utf-8";
                await context.Response.WriteAsync(json, context.RequestAborted);
            }));
    }
}
