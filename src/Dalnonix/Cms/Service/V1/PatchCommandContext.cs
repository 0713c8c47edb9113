/*
 * Context for a merge patch of a resource. The facade sets Existing, checks the precondition,
 * calls ApplyPatch to build Patched from a copy, refuses read-only resources and validates
 * Patched, then the extended validator the controller or a subclass assigned.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1;

internal class PatchCommandContext<T> : CommandContext<T>
    where T : class
{
    public required JsonPatchModel<T> Patch { get; init; }

    public Preconditions? Preconditions { get; init; }

    public SkipValidation SkipValidation { get; init; }

    public T? Existing { get; set; }

    public T? Patched { get; private set; }

    /// <summary>
    /// Runs after the patched model passed its own validation.
    /// </summary>
    public Action<PatchCommandContext<T>>? ExtendedModelValidator { get; set; }

    /// <summary>
    /// Applies the patch to Existing; the patch yields a new instance, so Existing stays unchanged.
    /// </summary>
    [MemberNotNull(nameof(Existing), nameof(Patched))]
    public void ApplyPatch()
    {
        var target = Existing ?? throw new InvalidOperationException($"{nameof(Existing)} must be assigned before calling {nameof(ApplyPatch)}.");
        Patch.ApplyTo(ref target);
        Patched = target;
    }

    /// <summary>
    /// Compares the precondition with Existing's last-modified time; a mismatch records 412.
    /// </summary>
    public bool CheckPrecondition()
    {
        if (Preconditions is not null && !Preconditions.Matches(ResourceProperty.Get<DateTimeOffset>(Existing, "LastModified")))
        {
            Problem(null, "The provided precondition did not match the current resource.", StatusCodes.Status412PreconditionFailed);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Refuses system resources and resources defined by a deployed model.
    /// </summary>
    public bool ValidateRestrictedResource()
    {
        var detail = ResourceProperty.GetRestrictedDetail(Key, Existing);
        if (detail is null)
        {
            return true;
        }
        Problem("RestrictedResource", detail, StatusCodes.Status400BadRequest);
        return false;
    }

    public bool ValidateModel()
    {
        if (Patched is null)
        {
            throw new InvalidOperationException($"{nameof(ApplyPatch)} must be called before {nameof(ValidateModel)}.");
        }
        if (!ValidateModel(Patched))
        {
            return false;
        }
        ExtendedModelValidator?.Invoke(this);
        return !HasProblems;
    }

    public virtual void NotFound()
    {
        NotFound($"Unable to find a resource with key '{Key}'.");
    }

    public void AddReadOnlyError(string field)
    {
        AddModelError($"The property '{field}' is read-only and cannot be modified.", field);
    }

    public void AddNotModifiableError(string field, string? errorType = null)
    {
        AddError($"The property '{field}' cannot be modified once created.", field, errorType: errorType);
        ProblemCode ??= errorType;
    }
}
