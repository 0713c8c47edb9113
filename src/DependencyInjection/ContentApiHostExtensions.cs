/*
 * The public start that a CMS site calls: AddContentApi creates the isolated API host builder,
 * applies the content API to it and registers the host-side services; UseContentApi mounts the
 * API's own pipeline under /_cms/v1.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1.IsolatedApi;

namespace Dalnonix.Cms.Service.V1.Content.DependencyInjection;

public static class ContentApiHostExtensions
{
    private const string PathBase = "/_cms/v1";

    public static IServiceCollection AddContentApi(this IServiceCollection services)
    {
        var builder = new IsolatedApiHostBuilder(services);
        builder.AddContentApi();
        services.AddSingleton(builder);
        return services;
    }

    public static IApplicationBuilder UseContentApi(this IApplicationBuilder app) =>
        app.ApplicationServices.GetRequiredService<IsolatedApiHostBuilder>().Mount(app, PathBase);
}
