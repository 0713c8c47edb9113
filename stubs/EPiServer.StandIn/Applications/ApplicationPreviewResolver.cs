/*
 * Stand-in for the CMS framework: builds preview links from the preview URL formats of websites.
 * The format for the item's content type wins over the one for its base type, which wins over the
 * one for any content. The tokens {id}, {version}, {key} and {locale} are filled in, and a path
 * becomes absolute on the website's primary (or first) host when absolute links are asked for.
 */
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Applications;

public sealed class ApplicationPreviewResolver : IApplicationPreviewResolver
{
    private readonly IApplicationRepository _applicationRepository;
    private readonly IContentRepository _contentRepository;
    private readonly IContentTypeRepository _contentTypeRepository;

    public ApplicationPreviewResolver(IApplicationRepository applicationRepository, IContentRepository contentRepository, IContentTypeRepository contentTypeRepository)
    {
        _applicationRepository = applicationRepository;
        _contentRepository = contentRepository;
        _contentTypeRepository = contentTypeRepository;
    }

    public async Task<IEnumerable<ApplicationPreview>> GetPreviewsAsync(ContentReference contentLink, ApplicationPreviewContext context, CancellationToken cancellationToken)
    {
        if (!_contentRepository.TryGet(contentLink, new LoaderOptions { LanguageLoaderOption.MasterLanguage() }, out IContent? content)
            || content is null
            || _contentTypeRepository.Load(content.ContentTypeID) is not { } contentType)
        {
            return [];
        }

        IEnumerable<Application> applications = context.Application is not null
            ? [context.Application]
            : await _applicationRepository.ListAsync(cancellationToken);

        var previews = new List<ApplicationPreview>();
        foreach (var website in applications.OfType<Website>())
        {
            var format = Find(website, UrlFormatKey.ContentType(contentType))
                ?? Find(website, UrlFormatKey.ContentTypeBase(contentType.Base))
                ?? Find(website, UrlFormatKey.Any);
            if (format is null)
                continue;

            var url = format.Format
                .Replace("{id}", content.ContentLink.ID.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
                .Replace("{version}", content.ContentLink.WorkID.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
                .Replace("{key}", content.ContentGuid.ToString("N"), StringComparison.OrdinalIgnoreCase)
                .Replace("{locale}", context.Locale?.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase);

            var host = website.Hosts.FirstOrDefault(h => h.Type == ApplicationHostType.Primary) ?? website.Hosts.FirstOrDefault();
            if (context.ForceAbsoluteUrls && url.StartsWith('/') && host?.Authority is { Length: > 0 } authority)
                url = $"{(host.PreferredUrlScheme == UrlScheme.Https ? "https" : "http")}://{authority}{url}";

            previews.Add(new ApplicationPreview(website.Name, url));
        }

        return previews;
    }

    private static UrlFormat? Find(Website website, UrlFormatKey key) =>
        website.PreviewUrlFormats.TryGetValue(key, out var format) ? format : null;
}
