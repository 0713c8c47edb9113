/*
 * Stand-in for the CMS framework: stores applications by name.
 */
namespace EPiServer.Applications;

public interface IApplicationRepository
{
    Task<Application?> GetAsync(string name, CancellationToken cancellationToken);

    Task<IEnumerable<Application>> ListAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Creates or updates the application; the argument receives the stored stamps.
    /// </summary>
    Task SaveAsync(Application application, CancellationToken cancellationToken);

    Task DeleteAsync(string name, CancellationToken cancellationToken);

    Task MakeDefaultAsync(IRoutableApplication application, bool makeDefault, CancellationToken cancellationToken);

    Task EnableAssetsAsync(IResourceableApplication application, bool enable, CancellationToken cancellationToken);
}
