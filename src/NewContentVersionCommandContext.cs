/*
 * Validates the body of a new content version. It collects errors for fields a new version may not
 * set, then runs the inherited model validation on the input.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal abstract class NewContentVersionCommandContext<TResult> : ContentVersionCommandContext<TResult>
    where TResult : class
{
    public required ContentVersion Input { get; init; }
    public SkipValidation SkipValidation { get; init; }

    public bool ValidateModel()
    {
        // An empty body key is accepted. Keys compare ignoring case, so path 'Abc' matches body
        // 'abc'.
        if (!string.IsNullOrEmpty(Input.Key) && !StringComparer.OrdinalIgnoreCase.Equals(Key, Input.Key))
        {
            AddModelError($"Content key in the request body '{Input.Key}' does not correspond to the key in the path '{Key}'.", "key");
        }

        // A media key is refused only when this context also carries an uploaded stream.
        if (this is IMediaUploadCommandContext mediaContext && mediaContext.MediaStream is not null)
        {
            if (!string.IsNullOrEmpty(Input.Media?.Key))
            {
                AddModelError("Media key cannot be assigned when uploading new media.", "media.key");
            }
        }

        // An unset status or Draft passes; Published, for example, adds an error.
        if (Input.Status != default && Input.Status != VersionStatus.Draft)
        {
            AddModelError($"Status is always 'draft' when creating a new content version.", "status");
        }

        if (Input.DelayPublishUntil.HasValue)
        {
            AddModelError($"The property 'delayPublishUntil' cannot be assigned when creating a new content version.", "delayPublishUntil");
        }

        // The errors added above are recorded before the inherited check runs.
        return ValidateModel(Input);
    }
}
