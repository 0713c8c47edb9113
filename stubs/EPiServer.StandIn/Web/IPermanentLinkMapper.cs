/*
 * Stand-in for the CMS framework: maps content GUIDs to content references and back.
 */
using EPiServer.Core;

namespace EPiServer.Web;

public interface IPermanentLinkMapper
{
    PermanentLinkMap? Find(Guid contentGuid);

    /// <summary>The WorkID of the reference is ignored.</summary>
    PermanentLinkMap? Find(ContentReference contentLink);

    /// <summary>One entry per known item; WorkIDs are ignored.</summary>
    IEnumerable<PermanentLinkMap> Find(IEnumerable<ContentReference> contentLinks);
}
