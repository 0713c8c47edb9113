/*
 * Stand-in for the CMS framework: a blueprint - content kept under the Blueprints root as a
 * template for new content, keyed by that content's GUID.
 */
using EPiServer.Core;
using EPiServer.Data.Entity;

namespace EPiServer.DataAbstraction;

public class Blueprint
{
    public Guid ID { get; set; }

    public string DisplayName { get; set; }

    public IContent Content { get; set; }

    /// <summary>
    /// A copy whose content is writable too.
    /// </summary>
    public Blueprint CreateWritableClone() => new()
    {
        ID = ID,
        DisplayName = DisplayName,
        Content = Content is IReadOnly { IsReadOnly: true } readOnly ? (IContent)readOnly.CreateWritableClone() : Content,
    };
}
