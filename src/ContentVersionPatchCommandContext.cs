/*
 * Carries a JSON Patch edit of one content version. The caller assigns Existing, then calls
 * ApplyPatch, then ValidateModel; each step throws if the one before it was skipped.
 * CheckPrecondition compares the client's precondition with Existing's last-modified stamp and
 * records 412 on a mismatch. ValidateModel rejects changes to identity fields (key, locale,
 * variation, content type, version) and to status and delayPublishUntil. Errors for locale,
 * variation and content type also set the problem code to InvalidOperation unless a code is
 * already set.
 */
using JsonPatch = Dalnonix.Cms.Service.V1.ModelBinding.JsonPatchModel<Dalnonix.Cms.Contracts.V1.Content.ContentVersion>;
using System.Diagnostics.CodeAnalysis;
using EPiServer.Core;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentVersionPatchCommandContext : ContentVersionCommandContext
{
    /// <summary>
    /// Version from the path, used both for the read-only version check and for the not-found
    /// message.
    /// </summary>
    public required string Version { get; init; }
    public required JsonPatch Patch { get; init; }
    public required Preconditions Preconditions { get; init; }
    public SkipValidation SkipValidation { get; init; }

    public ContentVersion? Existing { get; set; }
    /// <summary>
    /// Stays unset here; set by callers that need the stored item alongside its contract form.
    /// </summary>
    public IContent? InternalExisting { get; set; }
    public ContentVersion? Patched { get; set; }

    /// <summary>
    /// After this call, Patched holds the instance left in the local once the patch is applied to
    /// the existing model.
    /// </summary>
    [MemberNotNull(nameof(Existing), nameof(Patched))]
    public void ApplyPatch()
    {
        ContentVersion existing = Existing ?? throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(ApplyPatch)}.");
        Patch.ApplyTo(ref existing);
        Patched = existing;
    }

    public bool ValidateModel()
    {
        // Case-insensitive, so 'en' to 'EN' is not a change, but null to 'en' is.
        bool IsChanged(string? current, string? original) =>
            !StringComparer.OrdinalIgnoreCase.Equals(current, original);

        void AddNotModifiableError(string field)
        {
            AddError($"The property '{field}' cannot be modified once created.", field, errorType: "InvalidOperation");
            // Keeps any code set earlier, so the first code recorded wins.
            ProblemCode ??= "InvalidOperation";
        }

        // Patched is set only after ApplyPatch, which requires Existing, so Existing is also known
        // to be present below.
        if (Patched is null)
        {
            throw new InvalidOperationException($"{nameof(ApplyPatch)} must be called before {nameof(ValidateModel)}.");
        }

        // Can't unset the key
        if (string.IsNullOrEmpty(Patched.Key) || !StringComparer.OrdinalIgnoreCase.Equals(Patched.Key, Key))
        {
            AddModelError("The resource key cannot be modified once created.", "key");
        }

        if (IsChanged(Patched.Locale, Existing?.Locale))
            AddNotModifiableError("locale");

        if (IsChanged(Patched.Variation, Existing?.Variation))
            AddNotModifiableError("variation");

        if (IsChanged(Patched.ContentType, Existing?.ContentType))
            AddNotModifiableError("contentType");

        // Status is changed using the delete/update version-status endpoints.
        if (Patched.Status != Existing?.Status)
        {
            AddModelError("The property 'status' is read-only and cannot be modified.", "status");
        }

        // Not possible to change
        if (!StringComparer.OrdinalIgnoreCase.Equals(Patched.Version, Version))
        {
            AddModelError("The property 'version' is read-only and cannot be modified.", "version");
        }

        // Any value on the patched model is rejected.
        if (Patched.DelayPublishUntil.HasValue)
        {
            AddModelError("The property 'delayPublishUntil' is read-only and cannot be modified.", "delayPublishUntil");
        }

        return ValidateModel(Patched);
    }

    public bool CheckPrecondition()
    {
        if (Existing is null)
        {
            throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(CheckPrecondition)}.");
        }
        // A stale stamp stops the edit with 412 and no problem code.
        if (!Preconditions.Matches(Existing.LastModified))
        {
            Problem(null, "The provided precondition did not match the current resource.", 412);
            return false;
        }

        return true;
    }

    public override void NotFound()
    {
        NotFound($"Unable to find content with key '{Key}' and version '{Version}'.");
    }
}
