/*
 * What an API service callback gets to see of the host: the host application's built services.
 */
namespace Dalnonix.Cms.Service.V1.IsolatedApi;

public sealed class IsolatedApiBuilderContext
{
    public required IServiceProvider HostApplicationServices { get; init; }
}
