/*
 * Translates applications between the CMS's internal Website and InProcessWebsite objects and the
 * public API model, in both directions. Reading goes through MapToPublic, which copies the common
 * metadata and then adds routing, asset and preview data only where the internal object supports
 * them. Writing goes through MapToInternal, which checks the entry point and default flag, builds
 * or clones an internal application, and replaces its hosts and preview formats wholesale.
 * Problems are recorded on the OperationContext as field errors, so callers must check the context
 * even when an object comes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Applications;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Extensions;
using PublicModel = Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping
{
    internal class ApplicationMapper
    {
        private ContentReferenceMapper _contentReferenceMapper;
        private ContentBaseTypeMapper _contentBaseTypeMapper;
        /// <summary>
        /// These collaborators are only read after construction. The content type repository turns
        /// preview format keys into content type names and back.
        /// </summary>
        private IContentTypeRepository _contentTypeRepository;

        public ApplicationMapper(
            ContentReferenceMapper contentReferenceMapper,
            ContentBaseTypeMapper contentBaseTypeMapper,
            IContentTypeRepository contentTypeRepository)
        {
            _contentReferenceMapper = contentReferenceMapper;
            _contentBaseTypeMapper = contentBaseTypeMapper;
            _contentTypeRepository = contentTypeRepository;
        }

        /// <summary>
        /// Optional capabilities are found by type tests. An application that is not routable gets
        /// an empty host list, IsDefault false and no EntryPoint. One without a resources root gets
        /// UseApplicationSpecificAssets false and a null AssetsRoot. An empty DisplayName falls
        /// back to Name, and null audit strings become empty strings.
        /// </summary>
        public PublicModel.Application MapToPublic(Application internalApp)
        {
            bool isInProcess = internalApp is InProcessWebsite;
            var routable = internalApp as IRoutableApplication;
            var resourceable = internalApp as IResourceableApplication;

            var publicApp = new PublicModel.Application()
            {
                Key = internalApp.Name,
                DisplayName = string.IsNullOrEmpty(internalApp.DisplayName) ? internalApp.Name : internalApp.DisplayName,
                Type = isInProcess ? PublicModel.ApplicationType.InProcessWebsite : PublicModel.ApplicationType.Website,
                Source = internalApp.Source ?? string.Empty,
                Created = internalApp.Created.ToTimeStamp(),
                CreatedBy = internalApp.CreatedBy ?? string.Empty,
                LastModified = internalApp.Saved.ToTimeStamp(),
                LastModifiedBy = internalApp.SavedBy ?? string.Empty,
                IsDefault = routable?.IsDefault ?? false,
                Hosts = routable?.Hosts.Select(MapHostToPublic).ToList() ?? new List<PublicModel.ApplicationHost>(),
                UseApplicationSpecificAssets = resourceable is not null && !ContentReference.IsNullOrEmpty(resourceable.AssetsRoot),
                AssetsRoot = resourceable is not null && !ContentReference.IsNullOrEmpty(resourceable.AssetsRoot)
                    ? _contentReferenceMapper.MapToPublic(resourceable.AssetsRoot)
                    : null
            };

            // An empty entry point is reported as the public empty reference rather than null, so
            // every routable application carries an EntryPoint value.
            if (routable is not null)
            {
                publicApp.EntryPoint = ContentReference.IsNullOrEmpty(routable.EntryPoint) 
                    ? PublicModel.ContentReference.Empty 
                    : _contentReferenceMapper.MapToPublic(routable.EntryPoint);
            }

            // Preview tokens and URL formats exist only on Website; for other types these public
            // properties keep their defaults.
            if (internalApp is Website webApp)
            {
                publicApp.UsePreviewTokens = webApp.UsePreviewTokens;
                publicApp.PreviewUrlFormats = MapPreviewUrlFormatsToPublic(webApp.PreviewUrlFormats);
            }

            return publicApp;
        }

        /// <summary>
        /// When existing is given, it is cloned and updated, so its Name is kept and publicApp.Key
        /// and publicApp.Type are ignored; otherwise a new application of the requested type is
        /// created with Key as its name. It returns null after a blocking error, but preview format
        /// errors are only recorded and the application is still returned.
        /// </summary>
        public Application MapToInternal(OperationContext context, PublicModel.Application publicApp, Application existing = null)
        {
            var entryPoint = MapEntryPointToInternal(publicApp.EntryPoint);

            // The entry point is checked before anything else because both constructors need it; a
            // missing or unresolvable reference stops mapping with an error on the field
            // "entrypoint".
            if (entryPoint is null)
            {
                context.AddModelError($"Unable to find content with key: '{publicApp.EntryPoint?.Key}'", nameof(PublicModel.Application.EntryPoint).ToLowerInvariant());
                return null;
            }

            // A default application must be reachable through a host, so a missing Hosts list or
            // one with zero entries is rejected when IsDefault is set.
            if (publicApp is not null && publicApp.IsDefault && (publicApp.Hosts is null || publicApp.Hosts.Count == 0))
            {
                context.AddModelError("Application needs at least one host to make it default.", "isDefault");
                return null;
            }

            Application internalApp = existing is not null
                ? existing.CreateWritableClone()
                : publicApp.Type == PublicModel.ApplicationType.InProcessWebsite 
                    ? new InProcessWebsite(publicApp.Key, entryPoint)
                    : new Website(publicApp.Key, entryPoint);

            internalApp.DisplayName = publicApp.DisplayName;

            if (internalApp is InProcessWebsite ipApp)
            {
                // The constructor sets the entry point only for new objects, so a clone needs it
                // assigned here.
                if (existing is not null)
                {
                    ipApp.EntryPoint = entryPoint;
                }

                // Hosts are cleared and then rebuilt, so hosts left out of the request are removed
                // rather than kept.
                ipApp.Hosts.Clear();
                foreach (var host in publicApp.Hosts ?? [])
                {
                    ipApp.Hosts.Add(MapHostToInternal(host));
                }
            }
            else if (internalApp is Website webApp)
            {
                if (existing is not null)
                {
                    webApp.EntryPoint = entryPoint;
                }

                webApp.Hosts.Clear();
                foreach (var host in publicApp.Hosts ?? [])
                {
                    webApp.Hosts.Add(MapHostToInternal(host));
                }

                webApp.UsePreviewTokens = publicApp.UsePreviewTokens;
                // Preview formats also replace the existing set; a null PreviewUrlFormats leaves
                // the website with no formats.
                webApp.PreviewUrlFormats.Clear();
                
                if (publicApp.PreviewUrlFormats is not null)
                {
                    // Each entry is checked on its own. For example, {"any": "/p/{id}", "page":
                    // ""} keeps the "any" format and records "Preview url format cannot be empty."
                    // under previewUrlFormats.page. When two keys resolve to the same
                    // UrlFormatKey, such as "Any" and "any", the later value wins.
                    foreach (var (key, value) in publicApp.PreviewUrlFormats)
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            context.AddModelError("Preview url format cannot be empty.", $"previewUrlFormats.{key}");
                            continue;
                        }

                        // An unrecognised key has already produced an error inside
                        // MapUrlFormatKeyToInternal and is skipped here.
                        if (MapUrlFormatKeyToInternal(context, key) is UrlFormatKey formatKey)
                        {
                            webApp.PreviewUrlFormats[formatKey] = new UrlFormat(value);
                        }
                    }
                }
            }

            return internalApp;
        }

        private static PublicModel.ApplicationHost MapHostToPublic(ApplicationHost internalHost)
        {
            return new PublicModel.ApplicationHost
            {
                Authority = internalHost.Authority ?? string.Empty,
                Type = MapHostTypeToPublic(internalHost.Type),
                Locale = internalHost.Locale?.Name ?? string.Empty,
                PreferredUrlScheme = MapUrlSchemeToPublic(internalHost.PreferredUrlScheme)
            };
        }

        /// <summary>
        /// An empty locale means no culture. An unknown culture name makes GetCultureInfo throw
        /// CultureNotFoundException.
        /// </summary>
        private static ApplicationHost MapHostToInternal(PublicModel.ApplicationHost publicHost)
        {
            return new ApplicationHost(publicHost.Authority)
            {
                Type = MapHostTypeToInternal(publicHost.Type),
                Locale = string.IsNullOrEmpty(publicHost.Locale) ? null : CultureInfo.GetCultureInfo(publicHost.Locale),
                PreferredUrlScheme = MapUrlSchemeToInternal(publicHost.PreferredUrlScheme)
            };
        }

        /// <summary>
        /// Internal host types without a listed counterpart map to Default, and
        /// MapHostTypeToInternal does the same in reverse, so round trips keep only the six named
        /// types.
        /// </summary>
        private static PublicModel.ApplicationHostType MapHostTypeToPublic(ApplicationHostType type)
        {
            return type switch
            {
                ApplicationHostType.Primary => PublicModel.ApplicationHostType.Primary,
                ApplicationHostType.Preview => PublicModel.ApplicationHostType.Preview,
                ApplicationHostType.RedirectPermanent => PublicModel.ApplicationHostType.RedirectPermanent,
                ApplicationHostType.RedirectTemporary => PublicModel.ApplicationHostType.RedirectTemporary,
                ApplicationHostType.Edit => PublicModel.ApplicationHostType.Edit,
                ApplicationHostType.Media => PublicModel.ApplicationHostType.Media,
                _ => PublicModel.ApplicationHostType.Default,
            };
        }

        private static ApplicationHostType MapHostTypeToInternal(PublicModel.ApplicationHostType type)
        {
            if (type == PublicModel.ApplicationHostType.Primary)
            {
                return ApplicationHostType.Primary;
            }
            if (type == PublicModel.ApplicationHostType.Preview)
            {
                return ApplicationHostType.Preview;
            }
            if (type == PublicModel.ApplicationHostType.RedirectPermanent)
            {
                return ApplicationHostType.RedirectPermanent;
            }
            if (type == PublicModel.ApplicationHostType.RedirectTemporary)
            {
                return ApplicationHostType.RedirectTemporary;
            }
            if (type == PublicModel.ApplicationHostType.Edit)
            {
                return ApplicationHostType.Edit;
            }
            if (type == PublicModel.ApplicationHostType.Media)
            {
                return ApplicationHostType.Media;
            }
            return ApplicationHostType.Default;
        }

        /// <summary>
        /// Only Https is kept as such; every other scheme becomes Http, in both directions.
        /// </summary>
        private static PublicModel.UrlScheme MapUrlSchemeToPublic(UrlScheme scheme)
        {
            return scheme == UrlScheme.Https ? PublicModel.UrlScheme.Https : PublicModel.UrlScheme.Http;
        }

        private static UrlScheme MapUrlSchemeToInternal(PublicModel.UrlScheme scheme)
        {
            return scheme == PublicModel.UrlScheme.Https ? UrlScheme.Https : UrlScheme.Http;
        }

        /// <summary>
        /// Keys are compared ignoring case, so two internal keys whose public names differ only by
        /// case share one entry and the later format wins.
        /// </summary>
        private Dictionary<string, string> MapPreviewUrlFormatsToPublic(IDictionary<UrlFormatKey, UrlFormat> formats)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            foreach (var (key, format) in formats)
            {
                result[MapUrlFormatKeyToPublic(key)] = format.Format;
            }

            return result;
        }

        /// <summary>
        /// The base type wins over the content type id when both are set and the base maps. A key
        /// with neither becomes "any", the same token that MapUrlFormatKeyToInternal accepts. A
        /// content type that no longer loads gives its id.
        /// </summary>
        internal string MapUrlFormatKeyToPublic(UrlFormatKey key)
        {
            if (key.Base.HasValue)
            {
                if (_contentBaseTypeMapper.TryMapToPublic(key.Base.Value, out var baseType))
                {
                    return baseType.ToString();
                }
            }
            
            if (key.ContentTypeId.HasValue)
            {
                return _contentTypeRepository.Load(key.ContentTypeId.Value)?.Name ?? key.ContentTypeId.Value.ToString("N");
            }

            return "any";
        }

        /// <summary>
        /// Normalises a string key to its public form. The result is a base type name if the key
        /// maps to one, otherwise the name of a non-hidden content type whose GUID the string
        /// parses to, otherwise the string unchanged.
        /// </summary>
        internal string MapUrlFormatKeyToPublic(string key)
        {
            if (_contentBaseTypeMapper.TryMapToPublic((ContentTypeBase)key, out var baseType))
            {
                return baseType.ToString();
            }

            if (Guid.TryParse(key, out var id) && !SystemContentTypes.Hidden.Contains(id))
            {
                var contentType = _contentTypeRepository.Load(id);
                if (contentType != null)
                {
                    return contentType.Name;
                }
            }

            return key;
        }

        /// <summary>
        /// Tries three matches in order: the literal "any" in any case, then a public content base
        /// type, then a non-hidden content type loaded by the key. If all three fail, it records an
        /// error under previewUrlFormats.{key} and returns null.
        /// </summary>
        private UrlFormatKey? MapUrlFormatKeyToInternal(OperationContext context, string key)
        {
            if (string.Equals(key, "any", StringComparison.OrdinalIgnoreCase))
            {
                return UrlFormatKey.Any;
            }

            if (_contentBaseTypeMapper.TryMapToInternal((PublicModel.ContentBaseType)key, out var baseType))
            {
                return UrlFormatKey.ContentTypeBase(baseType);
            }

            var contentType = _contentTypeRepository.Load(key);
            if (contentType is not null && !SystemContentTypes.Hidden.Contains(contentType.GUID))
            {
                return UrlFormatKey.ContentType(contentType);
            }

            context.AddModelError("Invalid preview url format. Must be either 'any', a valid content type key, or a valid content base type.", $"previewUrlFormats.{key}");
            return null;
        }

        /// <summary>
        /// Returns null both for a null or empty public reference and for a key that resolves to no
        /// content, with deleted content excluded; MapToInternal turns either case into a field
        /// error.
        /// </summary>
        private ContentReference MapEntryPointToInternal(PublicModel.ContentReference entryPoint)
        {
            if (PublicModel.ContentReference.IsNullOrEmpty(entryPoint))
            {
                return null;
            }

            var mapped = _contentReferenceMapper.MapToInternal(entryPoint.Key);
            
            if (!ContentReference.IsNullOrEmpty(mapped))
            {
                return mapped;
            }

            return null;
        }
    }
}
