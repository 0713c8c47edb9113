/*
 * The binary of a media content version, named by its key.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class MediaData
{
    public string? Key { get; set; }
}
