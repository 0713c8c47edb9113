/*
 * Stand-in for the CMS framework: content that can be bound to a source item.
 */
namespace EPiServer.ContentBindings;

public interface IContentBindable
{
    ContentBinding? Binding { get; set; }
}
