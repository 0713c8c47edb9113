/*
 * Stand-in for the CMS framework: stores content types. Loads give copies and return null for
 * unknown types; saves write the assigned IDs and stamps back into the saved instances.
 */
namespace EPiServer.DataAbstraction;

public interface IContentTypeRepository
{
    IEnumerable<ContentType> List();

    ContentType? Load(int id);

    /// <summary>The type with the name, ignoring case; null for a null, empty or unknown name.</summary>
    ContentType? Load(string name);

    ContentType? Load(Guid guid);

    void Save(ContentType contentType, ContentTypeSaveOptions options);

    /// <summary>Saves all types at once, so they may refer to each other.</summary>
    void Save(IEnumerable<ContentType> contentTypes, ContentTypeSaveOptions options);

    void Delete(ContentType contentType);
}
