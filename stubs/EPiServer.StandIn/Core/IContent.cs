/*
 * Stand-in for the CMS framework: a content item stored in the content store.
 */
namespace EPiServer.Core;

public interface IContent : IContentData
{
    /// <summary>The item and the loaded version (WorkID); null or ID 0 while the item is not stored.</summary>
    ContentReference ContentLink { get; }

    ContentReference ParentLink { get; }

    Guid ContentGuid { get; set; }

    int ContentTypeID { get; }

    string Name { get; set; }

    /// <summary>True while the item (or an ancestor) is in the wastebasket.</summary>
    bool IsDeleted { get; }
}
