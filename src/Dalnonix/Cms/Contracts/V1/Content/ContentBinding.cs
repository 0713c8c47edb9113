/*
 * The content type binding that content was created through, and the content it was bound from.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentBinding
{
    public string ContentTypeBinding { get; set; }

    public ContentReference Source { get; set; }
}
