/*
 * Stand-in for the CMS framework: what a content validation is for - the item, the save action
 * and whether the save makes a new version.
 */
using EPiServer.Core;
using EPiServer.DataAccess;

namespace EPiServer.Validation;

public class ContentSaveValidationContext
{
    public ContentSaveValidationContext(IContent content, SaveAction saveAction, bool createNewVersion = false)
    {
        Content = content;
        SaveAction = saveAction;
        CreateNewVersion = createNewVersion;
    }

    public IContent Content { get; }

    public SaveAction SaveAction { get; }

    public bool CreateNewVersion { get; }
}
