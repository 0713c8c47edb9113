/*
 * Stand-in for the CMS framework: content that carries a binary file (a blob).
 */
using EPiServer.Framework.Blobs;

namespace EPiServer.Core;

public interface IContentMedia : IContent
{
    Blob? BinaryData { get; set; }

    /// <summary>The absolute blob container of the item; blobs of the item are named below it.</summary>
    Uri BinaryDataContainer { get; }

    string MimeType { get; }
}
