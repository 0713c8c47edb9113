/*
 * Validates that a string member is either null or a valid content key.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Contracts.V1.Content.DataAnnotations;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class ContentKeyAttribute : ValidationAttribute
{
    public ContentKeyAttribute()
        : base("The {0} field is not a valid content key.")
    {
    }

    public override bool IsValid(object? value) => value is null || value is string key && ContentKey.IsValid(key);
}
