/*
 * A content reference known only by its content GUID, for content that does not exist (yet). Its
 * ID stays 0, so it counts as an empty reference.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.Services;

internal class UnresolvedContentReference : ContentReference
{
    public UnresolvedContentReference(Guid contentGuid)
    {
        ContentGuid = contentGuid;
    }

    public Guid ContentGuid { get; }
}
