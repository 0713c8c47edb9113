/*
 * Loads single content items, batches and children from the EPiServer repository and filters out
 * anything the API must not expose. The key-based GetContentVersion turns a content key into a
 * GUID and maps it through permanent links to a reference. It then applies the requested version
 * and language and runs fixed checks in order: deleted, blueprint, access, locale match and hidden
 * content type. GetContent runs similar checks for a known reference in the master language, while
 * GetItems and GetChildren apply their filters lazily. A failed check returns null, except
 * restricted access in GetContentVersion, which throws AccessDeniedException unless
 * throwWhenRestricted is false.
 */
using System.Globalization;
using System.Security.Principal;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web;

using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.Problems;
using ContentReference = EPiServer.Core.ContentReference;
using ContentType = EPiServer.DataAbstraction.ContentType;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Handles loading <see cref="IContent"/> from EPiServer
/// </summary>
internal class EPiContentLoader
{
	private readonly IPermanentLinkMapper _permanentLinkMapper;
	private readonly IContentRepository _contentRepository;
	private readonly IContentTypeRepository _contentTypes;
	private readonly IContentAccessEvaluator _contentAccessEvaluator;

    public EPiContentLoader(
            IPermanentLinkMapper permanentLinkMapper,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
			IContentAccessEvaluator contentAccessEvaluator)
	{
		_permanentLinkMapper = permanentLinkMapper;
		_contentRepository = contentRepository;
		_contentTypes = contentTypeRepository;
		_contentAccessEvaluator = contentAccessEvaluator;
	}

	/// <summary>
	/// The nested class shares its name with EPiServer.Core.LoaderOptions, so the library type is
	/// written out in full. Master is one shared instance, while Get builds a new one per call. Get
	/// falls back to the master language when fallback is true and otherwise loads only the given
	/// culture.
	/// </summary>
	private static class LoaderOptions
	{
		public static readonly EPiServer.Core.LoaderOptions Master = new EPiServer.Core.LoaderOptions { LanguageLoaderOption.MasterLanguage() };
		public static EPiServer.Core.LoaderOptions Get(bool fallback, CultureInfo? culture = null)
		{
			if (fallback)
			{
				return new EPiServer.Core.LoaderOptions
				{
					LanguageLoaderOption.FallbackWithMaster(culture)
				};
			}
			return new EPiServer.Core.LoaderOptions { LanguageLoaderOption.Specific(culture) };
		}
	}

	/// <summary>
	/// This convenience method will extract the content guid and the locale
	/// </summary>
	public IContent? GetContentVersion(Contracts.V1.Content.ContentReference reference,
						bool resolveVersion = false,
						bool allowDeleted = false,
						bool allowFallback = false)
	{
		return GetContentVersion(reference.Key, reference.Version, reference.Locale,
						resolveVersion, allowDeleted, allowFallback);
	}

	public IContent? GetContentVersion(string key,
						string version = "",
						string locale = "",
						bool resolveVersion = false,
						bool allowDeleted = false,
						bool allowFallback = false,
						bool allowHiddenContent = false,
						bool allowHiddenContentType = false,
						bool allowExternalContent = false,
						bool throwWhenRestricted = true,
						AccessLevel requiredAccess = AccessLevel.Read,
						bool onlyPublished = false)
	{
		// The cheap checks come first: an empty key, a hidden system key, a failed GUID parse or a
		// failed locale parse all return null before any repository lookup.
		if (string.IsNullOrEmpty(key)) return null;

		if (!allowHiddenContent && SystemContent.Hidden.Contains(key))
		{
			return null;
		}
		if (!ContentKey.TryParseToGuid(key, out var guid)) return null;
		if (!locale.TryGet(true, out var culture)) return null;

		var permanentLink = _permanentLinkMapper.Find(guid);
		// A GUID with no permanent link, or a link without a content reference, ends in null.
		ContentReference? reference = permanentLink?.ContentReference;

		if (reference == null) return null;
		if (!allowExternalContent)
		{
			if (reference.IsExternalProvider)
			{
				//External content doesn't have a contentGuid and therefore should not be returned through this tool.
				return null;
			}
		}

		if (!string.IsNullOrEmpty(version))
		{
			// A numeric version is a work ID set on a writable clone of the reference, so "17"
			// loads work ID 17. A non-numeric version returns null instead of falling back to the
			// default version.
			if (int.TryParse(version, out var workId))
			{
				reference = reference.CreateWritableClone();
				reference.WorkID = workId;
			}
			else
			{
				return null;
			}
		}
		else if (resolveVersion)
		{
			// When no version is given and resolveVersion is true, a new reference is built with
			// the same ID, work ID and provider and with its last constructor argument set to
			// true.
			reference = new ContentReference(reference.ID, reference.WorkID, reference.ProviderName, true);
		}

		if (_contentRepository.TryGet(reference, LoaderOptions.Get(allowFallback, culture), out IContent? content))
		{
			if (!allowDeleted)
			{
				if (content.IsDeleted)
				{
					return null;
				}
			}

			if (content.IsBlueprint())
			{
				return null;
			}

			// Access is checked after the deleted and blueprint filters. A deleted item therefore
			// returns null rather than throwing when allowDeleted is false.
			if (!_contentAccessEvaluator.HasAccess(content, null, requiredAccess))
			{
				if (throwWhenRestricted)
				{
					throw new Problems.AccessDeniedException($"Unable to access content item with key '{key}'.");
				}
				return null;
			}

			if (!allowFallback)
			{
				// Without fallback the loaded language must equal the requested locale, compared
				// case-insensitively, so "EN" matches "en"; an empty locale skips this check.
				if (!string.IsNullOrEmpty(locale) && !StringComparer.OrdinalIgnoreCase.Equals(locale, content.Locale()))
				{
					return null;
				}
			}

			if (onlyPublished && content.Status() != EPiServer.Core.VersionStatus.Published) return null;

			if (!allowHiddenContentType)
			{
				// The content type is loaded for every item that reaches this point so its GUID
				// can be compared with the hidden type list.
				ContentType type = _contentTypes.Load(content.ContentTypeID);
				if (SystemContentTypes.HiddenContent.Contains(type.GUID))
					return null;
			}

			return content;
		}
		return null;
	}

	public IContent? GetContent(ContentReference contentLink, bool allowDeleted = false,
        bool allowSystemContent = false,
        bool allowHiddenContent = false,
        AccessLevel requiredAccess = AccessLevel.Read)
    {
        if (ContentReference.IsNullOrEmpty(contentLink))
        {
            return null;
        }

        // Always loads the master language, so the returned item may differ from the language of
        // the request.
        if (_contentRepository.TryGet(contentLink, LoaderOptions.Master, out IContent? content))
        {
            if (!allowSystemContent)
            {
                // Hidden system keys are compared in their formatted key form. Both this check and
                // the blueprint exclusion are skipped when allowSystemContent is true.
                if (SystemContent.Hidden.Contains(ContentKey.FormatAsKey(content.ContentGuid)) ||
                    content.IsBlueprint())
                {
                    return null;

                }
            }
            if (!allowDeleted)
            {
                if (content.IsDeleted)
                {
                    return null;
                }
            }
            // Unlike GetContentVersion, failed access here returns null and never throws.
            if (!_contentAccessEvaluator.HasAccess(content, null, requiredAccess))
            {
                return null;
            }
            if (!allowHiddenContent)
            {
                ContentType type = _contentTypes.Load(content.ContentTypeID);
                if (SystemContentTypes.HiddenContent.Contains(type.GUID))
                    return null;
            }

            return content;
        }
        return null;
    }

    internal IEnumerable<IContent> GetItems(IEnumerable<ContentReference> items, 
			bool allowDeleted = false,
			bool allowSystemContent = false)
	{
		// The Where filters are chained without materialising, so the deleted, system, blueprint
		// and access checks all run when the caller enumerates the sequence. Here system content
		// is matched by GUID against SystemContent.AllGuids, not against hidden keys.
		var result = _contentRepository.GetItems(items, LoaderOptions.Master);
		if (!allowDeleted)
		{
			result = result.Where(x => !x.IsDeleted);
		}
		if (!allowSystemContent)
		{
			result = result.Where(x => !SystemContent.AllGuids.Contains(x.ContentGuid));
		}
		result = result.Where(x => !x.IsBlueprint());
		result = result.Where(x => _contentAccessEvaluator.HasAccess(x, null, AccessLevel.Read));
		return result;
	}

	internal IEnumerable<IContent> GetChildren(string key, bool allowDeleted = false,
			bool allowSystemContent = false)
	{
		// The parent is resolved through GetContentVersion with hidden content types allowed. A
		// parent the caller cannot read therefore throws AccessDeniedException before any children
		// are loaded.
		IContent? content = GetContentVersion(key, allowHiddenContentType: true);
		if (content == null)
			return null!;

		var result = _contentRepository.GetChildren<IContent>(content.ContentLink, LoaderOptions.Master);
		if (!allowDeleted)
		{
			result = result.Where(x => !x.IsDeleted);
		}
		if (!allowSystemContent)
		{
			result = result.Where(x => !SystemContent.AllGuids.Contains(x.ContentGuid));
		}
		result = result.Where(x => !x.IsBlueprint());
		result = result.Where(x => _contentAccessEvaluator.HasAccess(x, null, AccessLevel.Read));

		return result;
	}
}
