/*
 * Extension helpers that read language, version, routing and blueprint facts from IContent by
 * testing which EPiServer interfaces the item implements. When an interface is absent they return
 * a fixed default, so callers can query any content type without casting.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Web.Routing;

using Dalnonix.Cms.Extensions;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Shared extension methods for Dalnonix CMS
/// </summary>
internal static class EPiContentExtensions
{
	/// <summary>
	/// Does content have any children
	/// </summary>
	public static bool HasChildren(this IContentRepository epiContentRepository, ContentReference contentReference)
	{
		// Requesting at most one child, starting at index 0, is enough to answer yes or no without
		// loading the full child list.
		return epiContentRepository.GetChildren<IContent>(contentReference, CultureInfo.InvariantCulture, 0, 1).Any();
	}

	[return: NotNullIfNotNull(nameof(content))]
	public static IContent? CreateWritableClone(this IContent content)
	{
		// Only read-only instances are cloned; writable content comes back as the same instance,
		// so changes affect the caller's object.
		if (content is EPiServer.Data.Entity.IReadOnly iro && iro.IsReadOnly)
		{
			return (IContent)iro.CreateWritableClone();
		}

		return content;
	}

	public static string Locale(this IContent content)
	{
		return content is ILocale c_locale ? c_locale.Language.Name : string.Empty;
	}

	public static IEnumerable<string> ExistingLocales(this IContent content)
	{
		if (content is ILocalizable loc)
		{
			return loc.ExistingLanguages.Select(x => x.Name);
		}
		if (content is ILocale lc)
		{
			return [lc.Language.Name];
		}
		return [];
	}

	public static VersionStatus Status(this IContent content)
	{
		// Content that does not implement IVersionable is always reported as Published.
		return content is IVersionable v ? v.Status : VersionStatus.Published;
	}


	public static bool IsVersionable(this IContent content)
	{
		return content is IVersionable;
	}

	public static bool IsLocalizable(this IContent content)
	{
		return content is ILocalizable;
	}

	public static bool CanReturnLocale(this IContent content)
	{
		return content is ILocale;
	}

	public static string MasterLanguage(this IContent content)
	{
		return content is ILocalizable l ? l.MasterLanguage.Name : "";
	}

	public static bool IsMasterLanguage(this IContent content)
	{
		// Content that is not localizable counts as its own master language, so this returns true
		// for it.
		return content is not ILocalizable l || l.Language.Equals(l.MasterLanguage);
	}

	public static bool IsPendingPublish(this IContent content)
	{
		return content is IVersionable v && v.IsPendingPublish;
	}

	public static bool IsBlueprint(this IContent content)
	{
		return content is EPiServer.Core.Internal.IBlueprintSettings b && b.IsBlueprint;
	}

	public static bool IsRoutable(this IContent content)
	{
		return content is IRoutable;
	}

	public static string RouteSegment(this IContent content)
	{
		return (content as IRoutable)?.RouteSegment ?? string.Empty;
	}

	/// <summary>
	/// Remove any bits that are not part of the command enum
	/// </summary>
	internal static SaveAction Command(this SaveAction action)
	{
		// Only the bits inside ActionMask are kept, so modifier flags combined with a command are
		// dropped.
		return action & SaveAction.ActionMask;
	}

	public static bool IsPatchVersion(this IContent content)
	{
		// A version counts as a patch only when its Variation string is non-empty.
		return content is IVersionable v && !string.IsNullOrEmpty(v.Variation);
	}
}
