/*
 * Builds an API with its own service container and request pipeline inside a host application.
 * Host service steps run at once on the host's services; API service and pipeline steps run when
 * the API is mounted, after the host container is built. Request services of the API fall back to
 * the host's, so controllers get the facades registered in the host container.
 */
using System.Reflection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dalnonix.Cms.Service.V1.Documentation;
using Dalnonix.Cms.Service.V1.Json;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

internal sealed class IsolatedApiHostBuilder(IServiceCollection hostServices) : IIsolatedApiHostBuilder
{
    private readonly List<Assembly> _controllerAssemblies = [];
    private readonly List<Action<IsolatedApiBuilderContext, IServiceCollection>> _apiServices = [];
    private readonly List<Action<IApplicationBuilder>> _apiApplication = [];

    public IIsolatedApiHostBuilder AddApiControllers<TMarker>()
    {
        _controllerAssemblies.Add(typeof(TMarker).Assembly);
        return this;
    }

    public IIsolatedApiHostBuilder ConfigureApiServices(Action<IsolatedApiBuilderContext, IServiceCollection> configure)
    {
        _apiServices.Add(configure);
        return this;
    }

    public IIsolatedApiHostBuilder ConfigureApiApplication(Action<IApplicationBuilder> configure)
    {
        _apiApplication.Add(configure);
        return this;
    }

    public IIsolatedApiHostBuilder ConfigureHostServices(Action<IServiceCollection> configure)
    {
        configure(hostServices);
        return this;
    }

    /// <summary>
    /// Builds the API container and pipeline and serves them under the path base.
    /// </summary>
    public IApplicationBuilder Mount(IApplicationBuilder app, PathString pathBase)
    {
        var host = app.ApplicationServices;
        var services = new ServiceCollection();
        services.AddSingleton(host.GetRequiredService<IHostEnvironment>());
        services.AddSingleton(host.GetRequiredService<ILoggerFactory>());
        services.AddSingleton(typeof(ILogger<>), typeof(Logger<>));
        services.AddSingleton(host.GetRequiredService<System.Diagnostics.DiagnosticListener>());
        services.AddSingleton(host.GetRequiredService<IOptions<AuthorizationOptions>>());
        // The host's schemes, so the API's forbid and challenge use the host's default scheme.
        services.AddSingleton(host.GetRequiredService<IOptions<AuthenticationOptions>>());
        services.AddSingleton(typeof(HostApplicationOptions<>), typeof(HostOptions<>));
        services.AddSingleton(new HostServices(host));
        services.AddAuthorization();
        services.AddOpenApiDocumentation();
        services.AddControllers(o =>
            {
                o.Conventions.Add(new ExperimentalApiConvention(host.GetRequiredService<IConfiguration>()));
                o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                // Named, so that the API description gives the merge-patch type of PATCH bodies.
                o.InputFormatters.OfType<SystemTextJsonInputFormatter>().Single().SupportedMediaTypes.Add("application/merge-patch+json");
                // Read from headers by their own binders, so the API description takes them for no query value.
                o.ModelMetadataDetailsProviders.Add(new BindingSourceMetadataProvider(typeof(ResponsePreference), BindingSource.Special));
                o.ModelMetadataDetailsProviders.Add(new BindingSourceMetadataProvider(typeof(Preconditions), BindingSource.Special));
            })
            .AddJsonOptions(o => o.JsonSerializerOptions.ConfigureForCoreModels())
            .ConfigureApiBehaviorOptions(o => o.InvalidModelStateResponseFactory = InvalidModelStateErrorProcessor.CreateProblemResult)
            .ConfigureApplicationPartManager(manager =>
            {
                manager.ApplicationParts.Clear();
                foreach (var assembly in _controllerAssemblies)
                {
                    manager.ApplicationParts.Add(new AssemblyPart(assembly));
                }
                manager.FeatureProviders.Add(new NonPublicControllerFeatureProvider());
            });

        var context = new IsolatedApiBuilderContext { HostApplicationServices = host };
        foreach (var configure in _apiServices)
        {
            configure(context, services);
        }

        var api = services.BuildServiceProvider();
        var apiApp = new ApplicationBuilder(api);
        apiApp.Use(async (httpContext, next) =>
        {
            var hostRequestServices = httpContext.RequestServices;
            await using var scope = api.CreateAsyncScope();
            httpContext.RequestServices = new HostFallbackServiceProvider(scope.ServiceProvider, hostRequestServices);
            try
            {
                await next(httpContext);
            }
            finally
            {
                httpContext.RequestServices = hostRequestServices;
            }
        });
        apiApp.UseRouting();
        foreach (var configure in _apiApplication)
        {
            configure(apiApp);
        }
        apiApp.UseAuthorization();
        apiApp.UseEndpoints(endpoints => endpoints.MapControllers());

        var pipeline = apiApp.Build();
        return app.Map(pathBase, branch => branch.Run(pipeline));
    }

    /// <summary>
    /// The host's options, read from the host container.
    /// </summary>
    private sealed class HostOptions<TOptions>(HostServices host)
        : HostApplicationOptions<TOptions>(host.Provider.GetRequiredService<IOptions<TOptions>>().Value)
        where TOptions : class;

    private sealed record HostServices(IServiceProvider Provider);

    /// <summary>
    /// Resolves from the API scope first, then from the host's request services.
    /// </summary>
    private sealed class HostFallbackServiceProvider(IServiceProvider api, IServiceProvider host)
        : IServiceProvider, IServiceProviderIsService
    {
        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(IServiceProvider) || serviceType == typeof(IServiceProviderIsService))
            {
                return this;
            }

            return api.GetService(serviceType) ?? host.GetService(serviceType);
        }

        public bool IsService(Type serviceType) =>
            api.GetService<IServiceProviderIsService>()?.IsService(serviceType) == true
            || host.GetService<IServiceProviderIsService>()?.IsService(serviceType) == true;
    }

    /// <summary>
    /// Takes the API's controllers, internal ones included.
    /// </summary>
    private sealed class NonPublicControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo) =>
            typeInfo.IsClass
            && !typeInfo.IsAbstract
            && !typeInfo.ContainsGenericParameters
            && typeInfo.Name.EndsWith("Controller", StringComparison.Ordinal)
            && typeof(ControllerBase).IsAssignableFrom(typeInfo);
    }

    /// <summary>
    /// Serves experimental controllers under experimental/ when the host's configuration turns their
    /// flag on, and drops them otherwise.
    /// </summary>
    private sealed class ExperimentalApiConvention(IConfiguration configuration) : IApplicationModelConvention
    {
        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.ToList())
            {
                var experimental = controller.ControllerType.GetCustomAttribute<ExperimentalApiAttribute>();
                if (experimental is null)
                {
                    continue;
                }

                if (!configuration.GetValue<bool>(experimental.FeatureFlag))
                {
                    application.Controllers.Remove(controller);
                    continue;
                }

                foreach (var selector in controller.Selectors.Where(s => s.AttributeRouteModel is not null))
                {
                    selector.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(
                        new AttributeRouteModel { Template = "experimental" }, selector.AttributeRouteModel);
                }
            }
        }
    }
}
