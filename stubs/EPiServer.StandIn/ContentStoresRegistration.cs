/*
 * Stand-in registration of the content, language and content type stores.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddContentStores(IServiceCollection services)
    {
    }
}
