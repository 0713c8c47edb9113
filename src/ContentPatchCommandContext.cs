/*
 * Drives a content patch in a fixed order. The caller assigns Existing, calls ApplyPatch to
 * produce Patched, then calls ValidateModel to check the result. CheckPrecondition compares
 * Existing's last-modified time against the request's preconditions. Each step throws
 * InvalidOperationException if the state it needs has not been set, which enforces that order.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Context for patching content.
/// </summary>
internal sealed class ContentPatchCommandContext : ContentCommandContext
{
    /// <summary>
    /// The patch object model.
    /// </summary>
    public required JsonPatchModel<ContentNode> Patch { get; init; }

    /// <summary>
    /// The existing content.
    /// </summary>
    public ContentNode? Existing { get; set; }

    /// <summary>
    /// Patched content object.
    /// </summary>
    public ContentNode? Patched { get; set; }

    /// <summary>
    /// Applies the patch from model binding to the existing content item.
    /// </summary>
    [MemberNotNull(nameof(Existing), nameof(Patched))]
    public void ApplyPatch()
    {
        var existingNode = Existing ?? throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(ApplyPatch)}().");
        // ApplyTo receives the local by reference, so Patched takes whatever node the local holds
        // afterwards.
        Patch.ApplyTo(ref existingNode);
        Patched = existingNode;
    }

    /// <summary>
    /// Validate the resulting content node.
    /// </summary>
    /// <returns>True if valid; otherwise, false.</returns>
    public bool ValidateModel()
    {
        if (Patched == null)
        {
            throw new InvalidOperationException($"{nameof(ApplyPatch)} must be called before {nameof(ValidateModel)}.");
        }

        // Keys are compared ordinally and ignoring case, so 'Abc' against route key 'abc' passes,
        // while an empty or different key is an error.
        if (string.IsNullOrEmpty(Patched.Key) || !StringComparer.OrdinalIgnoreCase.Equals(Patched.Key, Key))
        {
            AddModelError("The resource key cannot be modified once created.", "key");
            // Resetting the key to the route key lets the remaining checks and the final
            // validation run against the real item.
            Patched.Key = Key;
        }

        if (ContentKey.Equals(Patched.Container, Patched.Key))
        {
            Errors.Add($"The provided container '{Patched.Container}' matches the content key. The container cannot be set to itself.", "container");
        }

        // These two checks mirror the new-content rules: exactly one of container or owner must be
        // present after patching.
        if (!string.IsNullOrEmpty(Patched.Container) && !string.IsNullOrEmpty(Patched.Owner))
        {
            Errors.Add("The container and owner fields can't both be assigned.", "container");
        }

        if (string.IsNullOrEmpty(Patched.Container) && string.IsNullOrEmpty(Patched.Owner))
        {
            Errors.Add($"Either the container or owner field must be assigned.", "container");
        }

        // The errors above are already recorded when the shared validation of Patched runs.
        return ValidateModel(Patched);
    }

    /// <summary>
    /// Preconditions related to conditional operations.
    /// </summary>
    public required Preconditions Preconditions { get; init; }

    /// <summary>
    /// Validates the provided modification date matches a target entity to prevent out-of-band updates.
    /// </summary>
    /// <returns>True if modification date matches; otherwise, false.</returns>
    public bool CheckPrecondition()
    {
        if (Existing == null)
        {
            throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }

        // On a mismatch, a 412 Precondition Failed problem is recorded and false is returned; on a
        // match, true is returned and nothing is recorded.
        if (!Preconditions.Matches(Existing.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", StatusCodes.Status412PreconditionFailed);
            return false;
        }

        return true;
    }
}
