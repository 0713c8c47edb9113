/*
 * Stand-in registration of the content type, property definition, tab and validation settings stores.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddContentTypeStores(IServiceCollection services)
    {
    }
}
