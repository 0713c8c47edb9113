/*
 * Checks a request to create new content before it is handled. It records a model error for each
 * rule the input breaks, then passes the input to the shared model validation and returns that
 * result. The rules require exactly one of container or owner and forbid the item from naming
 * itself as its own container or owner. They also reject a media key, variation, status or delayed
 * publishing in the initial version, since a new item cannot take these.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Base context for new content commands such as create and copy.
/// </summary>
/// <typeparam name="TResult">The result type.</typeparam>
internal abstract class NewContentCommandContext<TResult>
    : CommandContext<TResult>
    where TResult : class
{
    /// <summary>
    /// The new content input.
    /// </summary>
    public required NewContent Input { get; init; }

    /// <summary>
    /// Options to control model validation.
    /// </summary>
    public SkipValidation SkipValidation { get; init; }

    /// <summary>
    /// Validates the new content input.
    /// </summary>
    /// <returns>True if valid; otherwise, false.</returns>
    public bool ValidateModel()
    {
        // Together with the check below for both being set, this requires exactly one of container
        // or owner; leaving both empty fails here.
        if (string.IsNullOrEmpty(Input.Container) && string.IsNullOrEmpty(Input.Owner))
        {
            AddModelError(
                "Either 'container' or 'owner' need to be specified when creating content.",
                "container");
        }

        // No check returns early, so a request that breaks several rules gets every error at once.
        if (ContentKey.Equals(Input.Key, Input.Container))
        {
            AddModelError(
                $"The provided container '{Input.Container}' matches the content key. The container cannot be set to itself.",
                "container");
        }

        if (ContentKey.Equals(Input.Key, Input.Owner))
        {
            AddModelError(
                $"The provided owner '{Input.Owner}' matches the content key. The owner cannot be set to itself.",
                "owner");
        }

        if (!string.IsNullOrEmpty(Input.Container) && !string.IsNullOrEmpty(Input.Owner))
        {
            AddModelError(
                "Container can't be combined with an Owner.",
                "container");
        }

        // Don't allow media or version/status assignments for new content creation.
        if (!string.IsNullOrEmpty(Input.InitialVersion.Media?.Key))
        {
            AddModelError(
                "Media key cannot be assigned when creating a new content item.",
                "initialVersion.media.key");
        }

        if (!string.IsNullOrEmpty(Input.InitialVersion.Variation))
        {
            AddModelError(
                "Variation cannot be assigned when creating a new content item.",
                "initialVersion.variation");
        }

        // Any status other than the type's default value is rejected.
        if (Input.InitialVersion.Status != default)
        {
            AddModelError(
                "Status cannot be assigned when creating a new content item.",
                "initialVersion.status");
        }

        if (Input.InitialVersion.DelayPublishUntil != null)
        {
            AddModelError(
                "The property 'delayPublishUntil' cannot be assigned when creating a new content item.",
                "initialVersion.delayPublishUntil");
        }

        // The boolean comes from ValidateModel(Input), which runs after all the errors above have
        // been recorded.
        return ValidateModel(Input);

    }
}
