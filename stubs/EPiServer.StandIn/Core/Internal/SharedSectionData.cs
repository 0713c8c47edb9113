/*
 * Stand-in for the CMS framework: a section saved as a content item of its own, as the content store
 * creates for section content types.
 */
using EPiServer.ContentBindings;
using EPiServer.Security;

namespace EPiServer.Core.Internal;

public class SharedSectionData : SectionData, IContent, ILocalizable, IVersionable, IChangeTrackable, IModifiedTrackable, IContentBindable, IBlueprintSettings, ISecurable
{
}
