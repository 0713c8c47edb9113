/*
 * Stand-in for the CMS framework: a block saved as a content item of its own (a shared block), as
 * the content store creates for block content types.
 */
using EPiServer.ContentBindings;
using EPiServer.Security;

namespace EPiServer.Core.Internal;

public class SharedBlockData : BlockData, IContent, ILocalizable, IVersionable, IChangeTrackable, IModifiedTrackable, IContentBindable, IBlueprintSettings, ISecurable
{
}
