/*
 * Stand-in for the CMS framework: what a content validation is for - the item, the save action
 * and whether the save makes a new version. The stand-in's validators check the item alone, so
 * the context keeps none of it.
 */
using EPiServer.Core;
using EPiServer.DataAccess;

namespace EPiServer.Validation;

public class ContentSaveValidationContext
{
    public ContentSaveValidationContext(IContent content, SaveAction saveAction, bool createNewVersion = false)
    {
    }
}
