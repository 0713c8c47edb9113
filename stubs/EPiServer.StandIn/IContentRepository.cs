/*
 * Stand-in for the CMS framework: loads, creates, saves, moves, copies and deletes content items and
 * their versions and language branches in the in-memory content store.
 */
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer;

public interface IContentRepository : IContentLoader
{
    /// <summary>The item with the GUID in the language the selector names; throws when missing.</summary>
    T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData;

    /// <summary>A WorkID above 0 loads exactly that version; otherwise the language options pick the branch.</summary>
    bool TryGet<T>(ContentReference contentLink, LoaderOptions settings, out T content) where T : IContentData;

    /// <summary>Missing references are skipped; each reference's WorkID selects its version.</summary>
    IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LoaderOptions settings);

    IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions settings) where T : IContentData;

    IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContent;

    /// <summary>A new, unsaved item of the content type under the parent, with the type's properties.</summary>
    T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo? language) where T : IContentData;

    /// <summary>A new, unsaved version of the item in another language.</summary>
    T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;

    /// <summary>Saves the item and returns the reference of the saved version.</summary>
    ContentReference Save(IContent content, SaveAction action);

    /// <summary>Deletes the item and everything below it for good.</summary>
    void Delete(ContentReference contentLink, bool forceDelete);

    void MoveToWastebasket(ContentReference contentLink);

    void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access);

    ContentReference Move(ContentReference contentLink, ContentReference destination);

    ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool workForMaster);
}
