/*
 * Stand-in for the CMS framework: contributes content type bases the system knows.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public interface IContentTypeBaseProvider
{
    IEnumerable<ContentTypeBase> ContentTypeBases { get; }
}
