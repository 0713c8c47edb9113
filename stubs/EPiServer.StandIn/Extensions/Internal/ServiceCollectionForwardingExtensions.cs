/*
 * Stand-in for the CMS framework: service registration helpers. Forwarding makes a second service
 * type resolve to the instance registered for the first; intercepting wraps every existing
 * registration of a service in a decorator.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EPiServer.Extensions.Internal;

public static class ServiceCollectionForwardingExtensions
{
    /// <summary>
    /// Registers <typeparamref name="TService"/> to resolve the <typeparamref name="TExisting"/>
    /// registration, unless <typeparamref name="TService"/> is registered already.
    /// </summary>
    public static IServiceCollection TryForward<TExisting, TService>(this IServiceCollection services)
        where TExisting : class, TService
        where TService : class
    {
        services.TryAdd(ServiceDescriptor.Describe(typeof(TService), sp => sp.GetRequiredService<TExisting>(), LifetimeOf<TExisting>(services)));
        return services;
    }

    /// <summary>
    /// Adds one <typeparamref name="TService"/> registration that resolves the
    /// <typeparamref name="TExisting"/> registration.
    /// </summary>
    public static IServiceCollection Forward<TExisting, TService>(this IServiceCollection services)
        where TExisting : class, TService
        where TService : class
    {
        services.Add(ServiceDescriptor.Describe(typeof(TService), sp => sp.GetRequiredService<TExisting>(), LifetimeOf<TExisting>(services)));
        return services;
    }

    /// <summary>
    /// Adds a <typeparamref name="TService"/> registration that resolves the
    /// <typeparamref name="TExisting"/> registration, unless one forwarding to it was added already.
    /// </summary>
    public static IServiceCollection TryForwardEnumerable<TExisting, TService>(this IServiceCollection services)
        where TExisting : class, TService
        where TService : class
    {
        if (!services.Any(d => d.ServiceType == typeof(TService) && d is ForwardingDescriptor f && f.Target == typeof(TExisting)))
            services.Add(new ForwardingDescriptor(typeof(TService), typeof(TExisting), LifetimeOf<TExisting>(services)));
        return services;
    }

    /// <summary>
    /// Replaces each registration of <typeparamref name="TService"/> with one that hands the
    /// instance it would have made to <paramref name="decorator"/> and resolves to the result.
    /// </summary>
    public static IServiceCollection Intercept<TService>(this IServiceCollection services, Func<IServiceProvider, TService, TService> decorator)
        where TService : class
    {
        for (int i = 0; i < services.Count; i++)
        {
            var original = services[i];
            if (original.ServiceType != typeof(TService) || original.IsKeyedService)
                continue;

            services[i] = ServiceDescriptor.Describe(typeof(TService), sp => decorator(sp, (TService)Create(sp, original)), original.Lifetime);
        }

        return services;
    }

    private static object Create(IServiceProvider services, ServiceDescriptor descriptor) =>
        descriptor.ImplementationInstance
        ?? descriptor.ImplementationFactory?.Invoke(services)
        ?? ActivatorUtilities.CreateInstance(services, descriptor.ImplementationType!);

    /// <summary>
    /// The lifetime of the last registration of the type, singleton when it is not registered.
    /// </summary>
    private static ServiceLifetime LifetimeOf<T>(IServiceCollection services) =>
        services.LastOrDefault(d => d.ServiceType == typeof(T))?.Lifetime ?? ServiceLifetime.Singleton;

    private sealed class ForwardingDescriptor : ServiceDescriptor
    {
        public ForwardingDescriptor(Type serviceType, Type target, ServiceLifetime lifetime)
            : base(serviceType, sp => sp.GetRequiredService(target), lifetime)
        {
            Target = target;
        }

        public Type Target { get; }
    }
}
