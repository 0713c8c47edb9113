/*
 * Stand-in for the CMS framework's service registration: one call adds every in-memory store of the
 * stand-in to a host's services.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    public static IServiceCollection AddCmsStandIn(this IServiceCollection services)
    {
        AddContentStores(services);
        AddContentTypeStores(services);
        AddOtherStores(services);
        AddPropertyStores(services);
        return services;
    }
}
