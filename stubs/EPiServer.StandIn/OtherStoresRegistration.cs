/*
 * Stand-in registration of the security, approval, project, blob and other stores.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddOtherStores(IServiceCollection services)
    {
    }
}
