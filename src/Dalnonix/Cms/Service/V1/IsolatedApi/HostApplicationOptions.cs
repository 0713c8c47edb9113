/*
 * Options of the host application made available to the API container, where the host's own
 * IOptions registrations are not visible.
 */
namespace Dalnonix.Cms.Service.V1.IsolatedApi;

public class HostApplicationOptions<TOptions>
    where TOptions : class
{
    public HostApplicationOptions(TOptions value)
    {
        Value = value;
    }

    public TOptions Value { get; }
}
