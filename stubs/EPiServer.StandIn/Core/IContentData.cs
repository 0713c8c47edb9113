/*
 * Stand-in for the CMS framework: anything that holds content properties (content items and blocks).
 */
namespace EPiServer.Core;

public interface IContentData
{
    PropertyDataCollection Property { get; }
}
