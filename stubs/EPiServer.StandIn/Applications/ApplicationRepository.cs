/*
 * Stand-in for the CMS framework: keeps applications in memory by name, ignoring case. Saving
 * stamps the application, stores its entry point without version, keeps its default flag and
 * asset folder, and refuses an empty name or a preview URL format that is neither an http(s) URL
 * nor a path. Enabling assets creates a folder for the application under the global assets.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Extensions.Internal;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Applications;

public sealed class ApplicationRepository : IApplicationRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Application> _applications = new(StringComparer.OrdinalIgnoreCase);
    private readonly IServiceProvider _services;
    private readonly IPrincipalAccessor _principalAccessor;

    /// <summary>
    /// The content stores are resolved on use, since they may depend on this one.
    /// </summary>
    public ApplicationRepository(IServiceProvider services, IPrincipalAccessor principalAccessor)
    {
        _services = services;
        _principalAccessor = principalAccessor;
    }

    public Task<Application?> GetAsync(string name, CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult(_applications.TryGetValue(name, out var application) ? application.CreateWritableClone() : null);
    }

    public Task<IEnumerable<Application>> ListAsync(CancellationToken cancellationToken)
    {
        lock (_lock)
            return Task.FromResult<IEnumerable<Application>>(_applications.Values.Select(a => a.CreateWritableClone()).ToList());
    }

    public Task SaveAsync(Application application, CancellationToken cancellationToken)
    {
        Validate(application);
        var now = DateTime.UtcNow;
        var user = _principalAccessor.CurrentName();
        lock (_lock)
        {
            var existing = _applications.GetValueOrDefault(application.Name);
            application.Created = existing?.Created ?? now;
            application.CreatedBy = existing is null ? user : existing.CreatedBy;
            application.Saved = now;
            application.SavedBy = user;
            SetEntryPoint(application, (application as IRoutableApplication)?.EntryPoint?.ToReferenceWithoutVersion());
            if (existing is not null)
            {
                SetDefault(application, (existing as IRoutableApplication)?.IsDefault ?? false);
                SetAssetsRoot(application, (existing as IResourceableApplication)?.AssetsRoot);
            }

            _applications[application.Name] = application.CreateWritableClone();
        }

        return Task.CompletedTask;
    }

    public Task DeleteAsync(string name, CancellationToken cancellationToken)
    {
        lock (_lock)
            _applications.Remove(name);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Making one application the default clears the flag on all others.
    /// </summary>
    public Task MakeDefaultAsync(IRoutableApplication application, bool makeDefault, CancellationToken cancellationToken)
    {
        var name = ((Application)application).Name;
        lock (_lock)
        {
            foreach (var stored in _applications.Values)
            {
                if (string.Equals(stored.Name, name, StringComparison.OrdinalIgnoreCase))
                    SetDefault(stored, makeDefault);
                else if (makeDefault)
                    SetDefault(stored, false);
            }
        }

        SetDefault((Application)application, makeDefault);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Enabling gives the application a new asset folder, named after it, under the global assets;
    /// disabling makes it use the shared assets again.
    /// </summary>
    public Task EnableAssetsAsync(IResourceableApplication application, bool enable, CancellationToken cancellationToken)
    {
        var app = (Application)application;
        ContentReference? assetsRoot = null;
        if (enable)
        {
            var contentRepository = _services.GetRequiredService<IContentRepository>();
            var folderType = _services.GetRequiredService<IContentTypeRepository>().Load(ContentTypeRepository.ContentFolderGuid)!;
            var folder = contentRepository.GetDefault<IContent>(new ContentReference(ContentReference.GlobalAssetsID), folderType.ID, null);
            folder.Name = app.Name;
            assetsRoot = contentRepository.Save(folder, SaveAction.Publish).ToReferenceWithoutVersion();
        }

        lock (_lock)
        {
            if (_applications.TryGetValue(app.Name, out var stored))
                SetAssetsRoot(stored, assetsRoot);
        }

        SetAssetsRoot(app, assetsRoot);
        return Task.CompletedTask;
    }

    private static void Validate(Application application)
    {
        var errors = new List<ValidationResult>();
        if (string.IsNullOrWhiteSpace(application.Name))
            errors.Add(new ValidationResult("'Name' is required.", ["Name"]));

        if (application is Website website)
        {
            foreach (var (key, format) in website.PreviewUrlFormats)
            {
                if (!IsUrlOrPath(format.Format))
                    errors.Add(new ValidationResult($"The preview url format '{format.Format}' must be an absolute http(s) URL or a path starting with '/'.", [$"PreviewUrlFormats.{Token(key)}"]));
            }
        }

        StandInValidation.ThrowIfAny(errors);
    }

    private static bool IsUrlOrPath(string? format) =>
        !string.IsNullOrEmpty(format)
        && (format.StartsWith('/') || (Uri.TryCreate(format, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"));

    /// <summary>
    /// The name a format key has in validation member names: the base type name, the content type
    /// GUID, or "any".
    /// </summary>
    private static string Token(UrlFormatKey key) =>
        key.Base?.ToString() ?? key.ContentTypeId?.ToString() ?? "any";

    private static void SetDefault(Application application, bool isDefault)
    {
        if (application is RoutableApplication routable)
            routable.IsDefault = isDefault;
    }

    private static void SetEntryPoint(Application application, ContentReference? entryPoint)
    {
        if (application is RoutableApplication routable && entryPoint is not null)
            routable.EntryPoint = entryPoint;
    }

    private static void SetAssetsRoot(Application application, ContentReference? assetsRoot)
    {
        if (application is RoutableApplication routable)
            routable.AssetsRoot = assetsRoot;
    }
}
