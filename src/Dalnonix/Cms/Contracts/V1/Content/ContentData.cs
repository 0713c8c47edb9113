/*
 * Content property values by property name, with the content type binding they came through. Base
 * of content components and content versions.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ContentData
{
    public ContentBinding? Binding { get; set; }

    public IDictionary<string, PropertyData> Properties { get; set; } = new Dictionary<string, PropertyData>();
}
