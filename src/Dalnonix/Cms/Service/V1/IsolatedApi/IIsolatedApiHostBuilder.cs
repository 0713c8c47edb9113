/*
 * Builds an API that runs isolated from its host: it has its own service container and request
 * pipeline, while the host container keeps the host's services. Each call records a step and
 * returns the builder so calls can chain.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

public interface IIsolatedApiHostBuilder
{
    /// <summary>
    /// Adds the controllers of the marker type's assembly to the API, internal ones included.
    /// </summary>
    IIsolatedApiHostBuilder AddApiControllers<TMarker>();

    /// <summary>
    /// Adds API container services. The host container is already built when the callback runs,
    /// and MVC is already registered in the API services.
    /// </summary>
    IIsolatedApiHostBuilder ConfigureApiServices(Action<IsolatedApiBuilderContext, IServiceCollection> configure);

    /// <summary>
    /// Adds steps to the API request pipeline.
    /// </summary>
    IIsolatedApiHostBuilder ConfigureApiApplication(Action<IApplicationBuilder> configure);

    /// <summary>
    /// Adds host container services.
    /// </summary>
    IIsolatedApiHostBuilder ConfigureHostServices(Action<IServiceCollection> configure);
}
