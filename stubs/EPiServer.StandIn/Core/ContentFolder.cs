/*
 * Stand-in for the CMS framework: a folder; neither localizable nor versioned.
 */
using EPiServer.Core.Internal;
using EPiServer.Security;

namespace EPiServer.Core;

public class ContentFolder : ContentData, IContent, IChangeTrackable, IBlueprintSettings, ISecurable
{
}
