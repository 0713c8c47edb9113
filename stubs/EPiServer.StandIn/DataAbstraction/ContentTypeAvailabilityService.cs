/*
 * Stand-in for the CMS framework: answers which content types may be created beneath items of a
 * content type, from the registered availability settings. A child type must be available (not a
 * contract) and allowed by the parent type's setting; listing also needs the user to have Create
 * access on the child type's access list.
 */
using System.Security.Principal;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

public class ContentTypeAvailabilityService
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly AvailableSettingsRepository _settings;

    public ContentTypeAvailabilityService(IContentTypeRepository contentTypeRepository, AvailableSettingsRepository settings)
    {
        _contentTypeRepository = contentTypeRepository;
        _settings = settings;
    }

    /// <summary>The setting registered for the type, or null (the type then allows every child type).</summary>
    public AvailableSetting? GetSetting(string contentTypeName) =>
        _contentTypeRepository.Load(contentTypeName) is { } contentType ? _settings.Get(contentType.ID) : null;

    public bool IsAllowed(string parentContentTypeName, string childContentTypeName)
    {
        var child = _contentTypeRepository.Load(childContentTypeName);
        return child is { IsAvailable: true } && (GetSetting(parentContentTypeName)?.Allows(child.Name) ?? true);
    }

    public IEnumerable<ContentType> ListAvailable(string contentTypeName, IPrincipal principal)
    {
        var setting = GetSetting(contentTypeName);
        return _contentTypeRepository.List()
            .Where(t => t.IsAvailable && (setting?.Allows(t.Name) ?? true))
            .Where(t => t.ACL is null || t.ACL.QueryDistinctAccess(principal, AccessLevel.Create))
            .ToList();
    }
}
