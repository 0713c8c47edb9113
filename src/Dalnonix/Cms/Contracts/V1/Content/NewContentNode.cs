/*
 * The result of creating content: the new content node together with its initial version.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class NewContentNode : ContentNode
{
    /// <summary>
    /// This copies node's values property by property. A ContentNode property that is not assigned
    /// here keeps its default in the new object.
    /// </summary>
    public NewContentNode(ContentNode node, ContentVersion initialVersion)
    {
        Key = node.Key;
        ContentType = node.ContentType;
        Container = node.Container;
        Owner = node.Owner;
        Created = node.Created;
        CreatedBy = node.CreatedBy;
        LastModified = node.LastModified;
        LastModifiedBy = node.LastModifiedBy;
        Deleted = node.Deleted;
        DeletedBy = node.DeletedBy;
        Locales = node.Locales;
        PrimaryLocale = node.PrimaryLocale;
        InitialVersion = initialVersion;
    }

    /// <summary>
    /// This is get-only and set only by the constructor, so the node and its first version come
    /// back together in a single response body.
    /// </summary>
    public ContentVersion InitialVersion { get; }
}
